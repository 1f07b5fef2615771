// Stand-in for the maker's framework enum Lanlavik.Windows.Data.ListViewAddState: how a list view takes an entity added to
// it: as a new item, as an item added, or becoming the current item.
namespace Lanlavik.Windows.Data
{
    public enum ListViewAddState
    {
        None = 0,
        New = 1,
        Added = 2,
        MovePosition = 3,
        // An item added as the copy of another, an item added while the list is updated (numbers chosen past the others)
        Duplicate = 4,
        Updating = 5
    }
}
