// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridTemplateColumn (assembly IW.Windows): a templated column of an ExtendedDataGrid.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridTemplateColumn : DataGridTemplateColumn
    {
    }
}
