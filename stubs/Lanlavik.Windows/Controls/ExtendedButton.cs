// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedButton (assembly IW.Windows): the framework's button.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedButton : Button
    {
    }
}
