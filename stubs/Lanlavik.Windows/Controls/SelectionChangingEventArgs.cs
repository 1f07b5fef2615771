// Stand-in for the maker's framework class Lanlavik.Windows.Controls.SelectionChangingEventArgs: the tab an
// ExtendedTabControl is about to leave and the one it is about to show; a handler that sets Cancel keeps the tab shown.
using System;

namespace Lanlavik.Windows.Controls
{
    public class SelectionChangingEventArgs : EventArgs
    {
        public SelectionChangingEventArgs(object currentTabItem, object newTabItem)
        {
            CurrentTabItem = currentTabItem;
            NewTabItem = newTabItem;
        }

        /// <summary>The tab shown until now.</summary>
        public object CurrentTabItem { get; }

        /// <summary>The tab asked for.</summary>
        public object NewTabItem { get; }

        /// <summary>Set to keep the current tab shown.</summary>
        public bool Cancel { get; set; }
    }
}
