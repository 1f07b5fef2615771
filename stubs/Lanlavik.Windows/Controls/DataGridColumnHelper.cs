// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DataGridColumnHelper: what a grid column is bound to
// (the path of its binding, or the member it sorts on when it has no binding of its own, as a template column).
using System.Windows.Controls;
using System.Windows.Data;

namespace Lanlavik.Windows.Controls
{
    public static class DataGridColumnHelper
    {
        /// <summary>The path the column is bound to ("" when it has none, or no column is given).</summary>
        public static string GetBindingPath(this DataGridColumn column)
        {
            if (column == null)
                return string.Empty;
            string path = ((column as DataGridBoundColumn)?.Binding as Binding)?.Path?.Path;
            if (string.IsNullOrEmpty(path))
                path = column.SortMemberPath;
            return path ?? string.Empty;
        }
    }
}
