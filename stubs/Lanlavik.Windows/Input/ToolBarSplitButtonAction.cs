// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarSplitButtonAction (assembly IW.Windows): a ribbon button running its command, with
// a drop-down list of further actions (its controls).
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarSplitButtonAction : ToolBarButtonAction
    {
        /// <summary>The actions of the drop-down list, in order.</summary>
        public ObservableCollection<FrameworkElement> Controls { get; } = new ObservableCollection<FrameworkElement>();
    }
}
