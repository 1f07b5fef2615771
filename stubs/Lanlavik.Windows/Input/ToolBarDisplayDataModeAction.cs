// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarDisplayDataModeAction (assembly IW.Windows): the
// group of the ribbon choosing how the active screen shows its data (its allowed display modes).
namespace Lanlavik.Windows.Input
{
    public class ToolBarDisplayDataModeAction : ToolBarGroupAction
    {
    }
}
