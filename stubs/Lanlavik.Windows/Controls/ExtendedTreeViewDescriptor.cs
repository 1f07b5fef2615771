// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedTreeViewDescriptor (assembly IW.Windows):
// how the nodes of one kind of an ExtendedTreeView answer the mouse: the handlers a page gives it are set on the button
// of each node of that kind (the sender of the events).
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedTreeViewDescriptor : Style
    {
        public ExtendedTreeViewDescriptor()
            : base(typeof(Button))
        {
        }

        public event MouseButtonEventHandler PreviewMouseDown
        {
            add { AddHandler(UIElement.PreviewMouseDownEvent, value); }
            remove { RemoveHandler(UIElement.PreviewMouseDownEvent, value); }
        }

        public event MouseButtonEventHandler PreviewMouseLeftButtonDown
        {
            add { AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, value); }
            remove { RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent, value); }
        }

        public event MouseButtonEventHandler PreviewMouseDoubleClick
        {
            add { AddHandler(Control.PreviewMouseDoubleClickEvent, value); }
            remove { RemoveHandler(Control.PreviewMouseDoubleClickEvent, value); }
        }

        private void AddHandler(RoutedEvent routedEvent, MouseButtonEventHandler handler)
        {
            Setters.Add(new EventSetter(routedEvent, handler));
        }

        private void RemoveHandler(RoutedEvent routedEvent, MouseButtonEventHandler handler)
        {
            EventSetter setter = Setters.OfType<EventSetter>().FirstOrDefault(s => s.Event == routedEvent && Equals(s.Handler, handler));
            if (setter != null && !IsSealed)
                Setters.Remove(setter);
        }
    }
}
