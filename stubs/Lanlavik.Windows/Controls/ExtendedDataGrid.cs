// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGrid (assembly IW.Windows): the framework's data grid.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGrid : DataGrid
    {
    }
}
