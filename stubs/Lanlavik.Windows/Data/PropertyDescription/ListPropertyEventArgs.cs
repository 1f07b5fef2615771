// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.ListPropertyEventArgs<TItemView>:
// an event of a list property of a view, about its list.
using System;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class ListPropertyEventArgs<TItemView> : EventArgs
    {
        public ListPropertyEventArgs(object entityView, ListView<TItemView> listView)
        {
            EntityView = entityView;
            ListView = listView;
        }

        public object EntityView { get; }

        public ListView<TItemView> ListView { get; }

        public bool Handled { get; set; }
    }
}
