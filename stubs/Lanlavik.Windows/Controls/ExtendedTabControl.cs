// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedTabControl (assembly IW.Windows): the framework's tab control.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedTabControl : TabControl
    {
    }
}
