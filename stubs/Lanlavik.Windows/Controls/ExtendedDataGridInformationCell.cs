// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridInformationCell (assembly IW.Windows):
// a cell of a grid's information (summary) row, showing a text (a total, a gap) under a column.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridInformationCell : TextBlock
    {
    }
}
