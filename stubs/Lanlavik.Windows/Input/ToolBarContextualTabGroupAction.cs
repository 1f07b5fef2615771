// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarContextualTabGroupAction (assembly IW.Windows): the contextual tabs a screen adds
// to the ribbon while it is active.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarContextualTabGroupAction : ItemsControl
    {
        public ToolBarContextualTabGroupAction()
        {
            ItemsSource = Tabs;
        }

        /// <summary>The tabs the screen adds, in order.</summary>
        public ObservableCollection<ToolBarTabAction> Tabs { get; } = new ObservableCollection<ToolBarTabAction>();
    }
}
