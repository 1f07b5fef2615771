// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.PreviewCurrentItemChangeEventArgs<TItemView>:
// the current item of a list property is about to change; Handled keeps CurrentItem current.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class PreviewCurrentItemChangeEventArgs<TItemView> : ListPropertyEventArgs<TItemView>
    {
        public PreviewCurrentItemChangeEventArgs(object entityView, ListView<TItemView> listView, TItemView currentItem) : base(entityView, listView)
        {
            CurrentItem = currentItem;
        }

        public TItemView CurrentItem { get; }
    }
}
