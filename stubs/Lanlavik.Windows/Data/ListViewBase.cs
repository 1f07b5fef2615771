// Stand-in for the maker's framework class Lanlavik.Windows.Data.ListViewBase<TView>: the views of a list of entities,
// with a current item, the items selected and the sort and grouping shown; changes are announced for binding.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Lanlavik.Windows.Data
{
    public class ListViewBase<TView> : ObservableCollection<TView>, IListView
    {
        private int _currentPosition = -1;
        private readonly ObservableCollection<TView> _selectedItems = new ObservableCollection<TView>();

        /// <summary>The view whose property the list is (set when the list property makes the list).</summary>
        public object Owner { get; set; }

        /// <summary>The module the list belongs to: its owner's (the owner itself when the owner is the module).</summary>
        public Internal.IUIModule Module => Owner as Internal.IUIModule ?? (Owner as Internal.IView)?.Module;

        private bool _hasRemovedItems;

        /// <summary>True while one of the item views is under edit.</summary>
        public bool IsModifying => this.OfType<UpdatableObjectBase>().Any(item => item.IsModifying);

        /// <summary>True when an item view was modified or added, or an item removed, since the list was made.</summary>
        public bool IsModified => _hasRemovedItems || this.OfType<UpdatableObjectBase>().Any(item => item.IsModified || item.IsAdded);

        public ListSortDescriptionCollection SortDescriptions { get; } = new ListSortDescriptionCollection();

        SortDescriptionCollection IListView.SortDescriptions => SortDescriptions;

        /// <summary>The grouping shown, outermost first.</summary>
        public ObservableCollection<GroupDescription> GroupDescriptions { get; } = new ObservableCollection<GroupDescription>();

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

        /// <summary>The items selected, in the order they were selected.</summary>
        private ReadOnlyObservableCollection<TView> _readOnlySelectedItems;

        /// <summary>The selected items, read-only; they tell their changes (a read-only collection too, as the delete managers take them).</summary>
        public ReadOnlyObservableCollection<TView> SelectedItems => _readOnlySelectedItems ??= new ReadOnlyObservableCollection<TView>(_selectedItems);

        System.Collections.IList IListView.SelectedItems => SelectedItems;

        /// <summary>How many items are selected: none, one or several.</summary>
        public ListSelectionState SelectionState
        {
            get
            {
                return _selectedItems.Count == 0 ? ListSelectionState.None
                    : _selectedItems.Count == 1 ? ListSelectionState.Single
                    : ListSelectionState.Multiple;
            }
        }

        /// <summary>Raised when items are selected (NewItems) or unselected (OldItems).</summary>
        public event NotifyCollectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Selects <paramref name="select"/> and unselects <paramref name="unselect"/>; items already in that state are passed
        /// over, and <see cref="SelectionChanged"/> is raised once when the selection changed.
        /// </summary>
        public void UpdateSelection(IEnumerable<TView> select, IEnumerable<TView> unselect)
        {
            var unselected = new List<TView>();
            foreach (TView item in unselect)
            {
                if (_selectedItems.Remove(item))
                    unselected.Add(item);
            }
            var selected = new List<TView>();
            foreach (TView item in select)
            {
                if (!_selectedItems.Contains(item))
                {
                    _selectedItems.Add(item);
                    selected.Add(item);
                }
            }
            if (selected.Count != 0 || unselected.Count != 0)
            {
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(SelectionState)));
                SelectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, selected, unselected));
            }
        }

        /// <summary>The same, for items given as another type (the map's views of the items): those that are not items of
        /// the list's type are passed over.</summary>
        public void UpdateSelection(System.Collections.IEnumerable select, System.Collections.IEnumerable unselect)
        {
            UpdateSelection(select.OfType<TView>().ToList(), unselect.OfType<TView>().ToList());
        }

        public void SelectAll() => UpdateSelection(this.ToList(), Enumerable.Empty<TView>());

        public void UnselectAll() => UpdateSelection(Enumerable.Empty<TView>(), _selectedItems.ToList());

        /// <summary>Removes the view given as an object (the list's non-generic remove); anything else is ignored.</summary>
        public void Remove(object item) => ((System.Collections.IList)this).Remove(item);

        protected override void RemoveItem(int index)
        {
            TView removed = this[index];
            _hasRemovedItems = true;
            UpdateSelection(Enumerable.Empty<TView>(), new[] { removed });
            base.RemoveItem(index);
            if (_currentPosition >= Count)
                CurrentPosition = Count - 1;
        }

        protected override void ClearItems()
        {
            UnselectAll();
            _hasRemovedItems |= Count > 0;
            base.ClearItems();
            CurrentPosition = -1;
        }
    }
}
