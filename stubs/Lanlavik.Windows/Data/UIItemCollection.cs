// Stand-in for the maker's framework class Lanlavik.Windows.Data.UIItemCollection<TView>: the items of a list shown by the
// user interface, with its current item moved by item or by position (a list view is one).
namespace Lanlavik.Windows.Data
{
    public class UIItemCollection<TView> : ListViewBase<TView>
    {
        /// <summary>Makes the item current; false when it is not in the list (no item is then current).</summary>
        public bool MoveCurrentTo(TView item)
        {
            CurrentItem = item;
            return CurrentPosition >= 0;
        }

        /// <summary>Makes the item at that position current; a position outside the list (-1) leaves no item current.</summary>
        public bool MoveCurrentToPosition(int position)
        {
            CurrentPosition = position >= 0 && position < Count ? position : -1;
            return CurrentPosition >= 0;
        }
    }
}
