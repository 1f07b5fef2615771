// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarMenuItemAction (assembly IW.Windows): an entry of a ribbon drop-down list.
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarMenuItemAction : MenuItem
    {
    }
}
