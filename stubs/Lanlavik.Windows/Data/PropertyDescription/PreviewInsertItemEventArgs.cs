// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.PreviewInsertItemEventArgs<TItemView>:
// a new item is about to be inserted in a list property; Handled stops it.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class PreviewInsertItemEventArgs<TItemView> : InsertItemEventArgs<TItemView>
    {
        public PreviewInsertItemEventArgs(object entityView, ListView<TItemView> listView, TItemView newItem, int index) : base(entityView, listView, newItem, index)
        {
        }
    }
}
