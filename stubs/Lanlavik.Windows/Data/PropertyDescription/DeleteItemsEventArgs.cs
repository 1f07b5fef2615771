// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.DeleteItemsEventArgs<TItemView>:
// items were deleted from a list property.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class DeleteItemsEventArgs<TItemView> : ListPropertyEventArgs<TItemView>
    {
        public DeleteItemsEventArgs(object entityView, ListView<TItemView> listView, IList<TItemView> deleteItems) : base(entityView, listView)
        {
            DeleteItems = deleteItems as ReadOnlyCollection<TItemView> ?? new ReadOnlyCollection<TItemView>(deleteItems ?? new List<TItemView>());
        }

        /// <summary>The deleted items, read-only (the delete managers take them so).</summary>
        public ReadOnlyCollection<TItemView> DeleteItems { get; }
    }
}
