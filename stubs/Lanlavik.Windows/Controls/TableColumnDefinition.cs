// Stand-in for the maker's framework class Lanlavik.Windows.Controls.TableColumnDefinition (assembly IW.Windows): a column of a TablePanel.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class TableColumnDefinition : ColumnDefinition
    {
    }
}
