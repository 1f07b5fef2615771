// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.DeleteRequestMessageEventArgs<TItemView>:
// asks the message of the confirmation shown before items of a list property are deleted (null or empty: none asked).
using System.Collections.Generic;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class DeleteRequestMessageEventArgs<TItemView> : DeleteItemsEventArgs<TItemView>
    {
        public DeleteRequestMessageEventArgs(object entityView, ListView<TItemView> listView, IList<TItemView> deleteItems) : base(entityView, listView, deleteItems)
        {
        }

        public string Message { get; set; }
    }
}
