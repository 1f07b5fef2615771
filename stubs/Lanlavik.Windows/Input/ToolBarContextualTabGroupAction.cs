// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarContextualTabGroupAction (assembly IW.Windows): the contextual tabs a screen adds to the ribbon.
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarContextualTabGroupAction : ItemsControl
    {
    }
}
