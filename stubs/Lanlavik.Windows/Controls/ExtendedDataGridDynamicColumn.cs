// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridDynamicColumn (assembly
// IW.Windows): a column of an ExtendedDataGrid whose rows hold values of different kinds (the characteristics' values);
// each cell shows its row's value as text and edits it in a text box.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridDynamicColumn : DataGridTextColumn
    {
    }
}
