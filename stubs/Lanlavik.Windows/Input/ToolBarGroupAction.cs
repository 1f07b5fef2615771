// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarGroupAction (assembly IW.Windows): a group of actions of the ribbon tool bar.
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarGroupAction : ItemsControl
    {
    }
}
