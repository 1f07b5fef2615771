// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarDropDownButtonAction (assembly IW.Windows): a ribbon button dropping down a list of actions.
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarDropDownButtonAction : ItemsControl
    {
    }
}
