// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridInformationRow (assembly
// IW.Windows): a row of information (totals, gaps) under the rows of an ExtendedDataGrid, its cells side by side.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridInformationRow : StackPanel
    {
        public ExtendedDataGridInformationRow()
        {
            Orientation = Orientation.Horizontal;
        }
    }
}
