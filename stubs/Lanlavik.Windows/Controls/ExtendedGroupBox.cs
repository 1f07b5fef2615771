// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedGroupBox (assembly IW.Windows): the framework's group box.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedGroupBox : GroupBox
    {
    }
}
