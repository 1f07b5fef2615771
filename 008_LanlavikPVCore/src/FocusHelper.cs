using System;
using System.Windows;
using System.Windows.Threading;

namespace Lanlavik.PV.Core
{
    /// <summary>
    /// Gives the focus to an element once the dispatcher has done what is pending (the element shown, laid out and
    /// loaded), as a form or a control just opened cannot take it yet.
    /// </summary>
    internal static class FocusHelper
    {
        public static void DelayedFocus(UIElement element)
        {
            if (element == null)
                return;
            element.Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() => element.Focus()));
        }
    }
}
