// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataTextColumn (assembly IW.Windows): a text column of a DisplayDataItemsControl.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataTextColumn : DataGridTextColumn
    {
    }
}
