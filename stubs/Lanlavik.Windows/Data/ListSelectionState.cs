// Stand-in for the maker's framework enum Lanlavik.Windows.Data.ListSelectionState: how many items of a list are selected.
namespace Lanlavik.Windows.Data
{
    public enum ListSelectionState
    {
        /// <summary>No item is selected.</summary>
        None,

        /// <summary>One item is selected.</summary>
        Single,

        /// <summary>Several items are selected.</summary>
        Multiple
    }
}
