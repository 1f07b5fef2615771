// Stand-in for the maker's framework class Lanlavik.Windows.Data.ListViewBase<TView>: the views of a list of entities,
// with a current item and the sort shown; changes are announced for binding.
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Lanlavik.Windows.Data
{
    public class ListViewBase<TView> : ObservableCollection<TView>
    {
        private int _currentPosition = -1;

        public SortDescriptionCollection SortDescriptions { get; } = new SortDescriptionCollection();

        /// <summary>Raised before the current item changes; Cancel keeps it.</summary>
        public event System.EventHandler<CancelEventArgs> CurrentChanging;

        public event System.EventHandler CurrentChanged;

        public int CurrentPosition
        {
            get { return _currentPosition; }
            set
            {
                if (value == _currentPosition)
                    return;
                var changing = new CancelEventArgs();
                CurrentChanging?.Invoke(this, changing);
                if (changing.Cancel)
                    return;
                _currentPosition = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentPosition)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentItem)));
                CurrentChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public TView CurrentItem
        {
            get { return _currentPosition >= 0 && _currentPosition < Count ? this[_currentPosition] : default(TView); }
            set { CurrentPosition = value == null ? -1 : IndexOf(value); }
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            if (_currentPosition >= Count)
                CurrentPosition = Count - 1;
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            CurrentPosition = -1;
        }
    }
}
