// Stand-in for the maker's framework class Lanlavik.Windows.Controls.Lookup (assembly IW.Windows): the field choosing a value among a list.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class Lookup : ComboBox
    {
    }
}
