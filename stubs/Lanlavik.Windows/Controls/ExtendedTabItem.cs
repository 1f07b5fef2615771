// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedTabItem (assembly IW.Windows): a tab of an ExtendedTabControl.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedTabItem : TabItem
    {
    }
}
