// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridTextColumn (assembly IW.Windows): a text column of an ExtendedDataGrid.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridTextColumn : DataGridTextColumn
    {
    }
}
