// Stand-in for the maker's framework class Lanlavik.Windows.Controls.Navigator (assembly IW.Windows): the bar that moves among the records of a screen.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class Navigator : ItemsControl
    {
    }
}
