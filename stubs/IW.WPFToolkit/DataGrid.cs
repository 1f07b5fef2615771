// Stand-in for the WPF Toolkit's data grid of the maker's assembly IW.WPFToolkit (namespace Microsoft.Windows.Controls): the
// grid the toolkit gave before WPF held one; it hands on to WPF's own data grid, and makes its rows the toolkit's rows.
using System.Windows;

namespace Microsoft.Windows.Controls
{
    public class DataGrid : System.Windows.Controls.DataGrid
    {
        protected override DependencyObject GetContainerForItemOverride() => new DataGridRow();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is DataGridRow;
    }

    /// <summary>A row of the toolkit's grid.</summary>
    public class DataGridRow : System.Windows.Controls.DataGridRow
    {
    }

    /// <summary>A cell of the toolkit's grid.</summary>
    public class DataGridCell : System.Windows.Controls.DataGridCell
    {
    }

    public abstract class DataGridColumn : System.Windows.Controls.DataGridColumn
    {
    }

    public abstract class DataGridBoundColumn : System.Windows.Controls.DataGridBoundColumn
    {
    }

    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn
    {
    }

    public class DataGridCheckBoxColumn : System.Windows.Controls.DataGridCheckBoxColumn
    {
    }

    public class DataGridTemplateColumn : System.Windows.Controls.DataGridTemplateColumn
    {
    }

    /// <summary>Which headers the grid shows.</summary>
    [System.Flags]
    public enum DataGridHeadersVisibility
    {
        None = 0,
        Column = 1,
        Row = 2,
        All = Column | Row
    }
}
