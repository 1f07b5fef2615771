// Stand-in for the maker's framework class Lanlavik.Windows.ViewModel (assembly Lanlavik.Windows): the view model a page
// reaches through statics in its bindings: the view model of the screen shown (ViewModelInstance, set by the host when it
// shows a module's view) and the path to the view of the item of its list being edited (ChildItemViewInstance).
using System.ComponentModel;
using System.Windows;

namespace Lanlavik.Windows
{
    public class ViewModel : INotifyPropertyChanged
    {
        private object _childItemView;

        public static ViewModel ViewModelInstance { get; } = new ViewModel();

        public static PropertyPath ChildItemViewInstance { get; } = new PropertyPath(nameof(ChildItemView));

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The view of the item of the screen's list being edited.</summary>
        public object ChildItemView
        {
            get => _childItemView;
            set
            {
                _childItemView = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ChildItemView)));
            }
        }
    }
}
