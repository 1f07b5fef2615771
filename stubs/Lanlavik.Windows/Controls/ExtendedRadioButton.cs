// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedRadioButton (assembly IW.Windows): the framework's radio button.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedRadioButton : RadioButton
    {
    }
}
