// Stand-in for the maker's framework class Lanlavik.Runtime.InteropServices.FocusHelper: gives the focus to an element once
// the dispatcher has done what is pending (the element shown, laid out and loaded), as an element just opened or just
// refreshed cannot take it yet.
using System.Windows;
using System.Windows.Threading;

namespace Lanlavik.Runtime.InteropServices
{
    public static class FocusHelper
    {
        public static void DelayedFocus(UIElement element)
        {
            if (element == null)
                return;
            element.Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() => element.Focus()));
        }
    }
}
