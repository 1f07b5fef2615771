// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedTextBox (assembly IW.Windows): the framework's text box.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedTextBox : TextBox
    {
    }
}
