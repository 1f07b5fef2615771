// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarMenuItemAction (assembly IW.Windows): an entry of a ribbon drop-down list; a
// checkable one tells when it is ticked or unticked (IsCheckedChanged, with the value before and after).
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarMenuItemAction : MenuItem
    {
        static ToolBarMenuItemAction()
        {
            IsCheckedProperty.OverrideMetadata(typeof(ToolBarMenuItemAction), new FrameworkPropertyMetadata(false,
                (d, e) => ((ToolBarMenuItemAction)d).IsCheckedChanged?.Invoke(d, new ValueChangedEventArgs(e.OldValue, e.NewValue))));
        }

        /// <summary>Raised when the entry is ticked or unticked.</summary>
        public event EventHandler<ValueChangedEventArgs> IsCheckedChanged;
    }
}
