// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.PreviewAddItemEventArgs<TItemView>:
// an item is about to be added to a list property; Handled stops it.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class PreviewAddItemEventArgs<TItemView> : AddItemEventArgs<TItemView>
    {
        public PreviewAddItemEventArgs(object entityView, ListView<TItemView> listView, TItemView newItem) : base(entityView, listView, newItem)
        {
        }
    }
}
