// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.PreviewDeleteItemsEventArgs<TItemView>:
// items are about to be deleted from a list property; Handled keeps them.
using System.Collections.Generic;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class PreviewDeleteItemsEventArgs<TItemView> : DeleteItemsEventArgs<TItemView>
    {
        public PreviewDeleteItemsEventArgs(object entityView, ListView<TItemView> listView, IList<TItemView> deleteItems) : base(entityView, listView, deleteItems)
        {
        }
    }
}
