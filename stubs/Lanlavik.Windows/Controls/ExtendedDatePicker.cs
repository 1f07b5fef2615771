// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDatePicker (assembly IW.Windows): the framework's date field.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDatePicker : DatePicker
    {
    }
}
