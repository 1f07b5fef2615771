// Stand-in for the maker's framework enum Lanlavik.Windows.Data.UpdatesPendingState: the updates an item view holds that are not
// saved yet (ViewBase.UpdatesPendingState).
namespace Lanlavik.Windows.Data
{
    public enum UpdatesPendingState
    {
        /// <summary>Nothing to save.</summary>
        None = 0,

        /// <summary>A new item, to be added.</summary>
        Added = 1,

        /// <summary>An item modified, to be updated.</summary>
        Modified = 2,

        /// <summary>An item the user had recalculated (its values computed again on demand), to be updated.</summary>
        RecalculateByUser = 3
    }
}
