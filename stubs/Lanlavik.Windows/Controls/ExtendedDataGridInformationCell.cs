// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridInformationCell (assembly
// IW.Windows): a cell of an information row of an ExtendedDataGrid (a total, a gap), showing its text.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridInformationCell : TextBlock
    {
    }
}
