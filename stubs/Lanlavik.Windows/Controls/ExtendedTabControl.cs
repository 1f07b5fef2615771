// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedTabControl (assembly IW.Windows): the framework's tab control.
// Before the selected tab changes it raises SelectionChanging (the tab being left in CurrentTabItem); a handler setting
// Cancel keeps that tab selected.
using System;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedTabControl : TabControl
    {
        private bool _restoring;

        /// <summary>Raised before the selected tab changes; Cancel keeps the tab being left.</summary>
        public event EventHandler<SelectionChangingEventArgs> SelectionChanging;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (!_restoring && e.RemovedItems.Count > 0 && SelectionChanging != null)
            {
                var changing = new SelectionChangingEventArgs(e.RemovedItems[0] as TabItem);
                SelectionChanging(this, changing);
                if (changing.Cancel)
                {
                    _restoring = true;
                    try
                    {
                        SelectedItem = e.RemovedItems[0];
                    }
                    finally
                    {
                        _restoring = false;
                    }
                    e.Handled = true;
                    return;
                }
            }
            base.OnSelectionChanged(e);
        }
    }

    /// <summary>The selected tab of an ExtendedTabControl is about to change.</summary>
    public class SelectionChangingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public SelectionChangingEventArgs(TabItem currentTabItem)
        {
            CurrentTabItem = currentTabItem;
        }

        /// <summary>The tab being left.</summary>
        public TabItem CurrentTabItem { get; }
    }
}
