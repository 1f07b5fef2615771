// Stand-in for the maker's framework: the additions and deletions a module manager's default append and delete make in
// a list view, whatever its item type.
namespace Lanlavik.Windows.Data
{
    internal interface IEditableListView
    {
        /// <summary>Adds a new item (its edit begun as an addition), makes it current and gives it.</summary>
        object AddNew();

        /// <summary>Removes the selected items (the current one when none is selected); true when one was removed.</summary>
        bool RemoveSelected();

        /// <summary>Cancels the list's edit: the items being added leave it, the others' edits are cancelled.</summary>
        void CancelEdit();
    }
}
