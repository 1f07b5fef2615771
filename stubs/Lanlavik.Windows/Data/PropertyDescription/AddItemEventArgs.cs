// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.AddItemEventArgs<TItemView>: an item
// was added to a list property.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class AddItemEventArgs<TItemView> : ListPropertyEventArgs<TItemView>
    {
        public AddItemEventArgs(object entityView, ListView<TItemView> listView, TItemView newItem) : base(entityView, listView)
        {
            NewItem = newItem;
        }

        public TItemView NewItem { get; set; }
    }
}
