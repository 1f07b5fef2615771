// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.CurrentItemChangeEventArgs<TItemView>:
// the current item of a list property changed.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class CurrentItemChangeEventArgs<TItemView> : ListPropertyEventArgs<TItemView>
    {
        public CurrentItemChangeEventArgs(object entityView, ListView<TItemView> listView, TItemView oldCurrentItem, TItemView newCurrentItem) : base(entityView, listView)
        {
            OldCurrentItem = oldCurrentItem;
            NewCurrentItem = newCurrentItem;
        }

        public TItemView OldCurrentItem { get; }

        public TItemView NewCurrentItem { get; }
    }
}
