// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridCheckBoxColumn (assembly IW.Windows): a check box column of an ExtendedDataGrid.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridCheckBoxColumn : DataGridCheckBoxColumn
    {
    }
}
