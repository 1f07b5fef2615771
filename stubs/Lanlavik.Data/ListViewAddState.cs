// Stand-in for the maker's framework enum Lanlavik.Data.ListViewAddState: how a list view takes an entity added to
// it: as a new item, as an item added, or becoming the current item.
namespace Lanlavik.Data
{
    public enum ListViewAddState
    {
        None = 0,
        New = 1,
        Added = 2,
        MovePosition = 3,
        /// <summary>Added while the list is being filled: the item stays in its adding edit until the list's
        /// ForceEndEditOnAdding.</summary>
        Adding = 4,
        // An item added as the copy of another, an item added while the list is updated (numbers chosen past the others)
        Duplicate = 5,
        Updating = 6
    }
}
