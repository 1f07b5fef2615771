// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarButtonAction (assembly IW.Windows): a button of the ribbon tool bar.
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarButtonAction : Button
    {
    }
}
