// Stand-in for the maker's framework class Lanlavik.Windows.Data.ListView<TView>: the views of a list property of a view
// (see ListViewBase).
namespace Lanlavik.Windows.Data
{
    public class ListView<TView> : ListViewBase<TView>
    {
        /// <summary>Whether an edit of the list is open (its items added and removed are then part of the owner's edit).</summary>
        public bool IsEditing { get; private set; }

        /// <summary>Opens an edit of the list, before items are added to or removed from it.</summary>
        public void BeginEdit() => IsEditing = true;
    }
}
