// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedCheckBox (assembly IW.Windows): the framework's check box.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedCheckBox : CheckBox
    {
    }
}
