// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.DeleteItemsEventArgs<TItemView>:
// items were deleted from a list property.
using System.Collections.Generic;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class DeleteItemsEventArgs<TItemView> : ListPropertyEventArgs<TItemView>
    {
        public DeleteItemsEventArgs(object entityView, ListView<TItemView> listView, IList<TItemView> deleteItems) : base(entityView, listView)
        {
            DeleteItems = deleteItems;
        }

        public IList<TItemView> DeleteItems { get; }
    }
}
