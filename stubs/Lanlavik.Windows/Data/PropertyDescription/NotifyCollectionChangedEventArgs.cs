// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.NotifyCollectionChangedEventArgs<TItemView>:
// a change of a list property's sort or grouping, about its list view.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class NotifyCollectionChangedEventArgs<TItemView> : ListPropertyEventArgs<TItemView>
    {
        public NotifyCollectionChangedEventArgs(object entityView, ListView<TItemView> listView) : base(entityView, listView)
        {
        }
    }
}
