// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarTabAction (assembly IW.Windows): a tab of the ribbon tool bar holding its groups and buttons.
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarTabAction : ItemsControl
    {
    }
}
