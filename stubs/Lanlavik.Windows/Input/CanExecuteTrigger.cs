// Stand-in for the maker's framework enum Lanlavik.Windows.Input.CanExecuteTrigger: when a view command asks again
// whether it can run.
namespace Lanlavik.Windows.Input
{
    public enum CanExecuteTrigger
    {
        /// <summary>Whenever WPF requeries commands.</summary>
        Default = 0,
        /// <summary>When a property of the view changes.</summary>
        SourcePropertyChanged = 1,
        /// <summary>When the selection of the view's list changes.</summary>
        SelectionChanged = 2
    }
}
