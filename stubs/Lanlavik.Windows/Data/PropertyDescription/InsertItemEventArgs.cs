// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.InsertItemEventArgs<TItemView>: a new
// item was inserted in a list property at a position (rather than added at its end).
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class InsertItemEventArgs<TItemView> : ListPropertyEventArgs<TItemView>
    {
        public InsertItemEventArgs(object entityView, ListView<TItemView> listView, TItemView newItem, int index) : base(entityView, listView)
        {
            NewItem = newItem;
            Index = index;
        }

        /// <summary>The item inserted.</summary>
        public TItemView NewItem { get; set; }

        /// <summary>Its position in the list.</summary>
        public int Index { get; }
    }
}
