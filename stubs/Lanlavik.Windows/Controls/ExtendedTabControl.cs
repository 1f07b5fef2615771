// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedTabControl (assembly IW.Windows): the framework's tab control.
// Before it leaves a tab it raises SelectionChanging; a handler that cancels keeps the tab shown.
using System;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedTabControl : TabControl
    {
        private bool _isRestoringSelection;

        /// <summary>Raised before the control leaves the tab shown for another.</summary>
        public event EventHandler<SelectionChangingEventArgs> SelectionChanging;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (!_isRestoringSelection && SelectionChanging != null && e.RemovedItems.Count > 0)
            {
                var changing = new SelectionChangingEventArgs(e.RemovedItems[0], e.AddedItems.Count > 0 ? e.AddedItems[0] : null);
                SelectionChanging(this, changing);
                if (changing.Cancel)
                {
                    _isRestoringSelection = true;
                    try
                    {
                        SelectedItem = changing.CurrentTabItem;
                    }
                    finally
                    {
                        _isRestoringSelection = false;
                    }
                    e.Handled = true;
                    return;
                }
            }
            base.OnSelectionChanged(e);
        }
    }
}
