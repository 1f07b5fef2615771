using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Reads the sort of the grids from a screen's saved layout, for the lookups that sort their items themselves.
    /// </summary>
    public static class FormatStateHelperPV
    {
        /// <summary>
        /// The columns the grids of the saved layout are sorted on, by their rank among the sorted ones (none when there is
        /// no layout or no sorted column).
        /// </summary>
        public static List<SortedColumn> GetSortedColumns(MainFormatState mainFormatState)
        {
            List<SortedColumn> sortedColumns = new List<SortedColumn>();
            if (mainFormatState?.FormatStates == null)
                return sortedColumns;

            foreach (ExtendedDataGridFormatState grid in mainFormatState.FormatStates.OfType<ExtendedDataGridFormatState>())
            {
                foreach (ExtendedDataGridColumnFormatState column in grid.ColumnFormatStates
                             .Where(item => item.SortDirection.HasValue)
                             .OrderBy(item => item.SortOrder))
                {
                    sortedColumns.Add(new SortedColumn
                    {
                        Name = column.Name,
                        SortOrder = column.SortOrder,
                        Direction = column.SortDirection == ListSortDirection.Descending ? SortDirection.Descending : SortDirection.Ascending
                    });
                }
            }

            return sortedColumns;
        }

        /// <summary>
        /// Replaces the sort columns a lookup keeps by those of the layout loaded; the result (created when none is given)
        /// keeps what went wrong.
        /// </summary>
        public static void ApplySortFormatState(MainFormatState mainFormatState, ref List<SortedColumn> sortColumns, ref BusinessResult businessResult)
        {
            if (businessResult == null)
                businessResult = new BusinessResult();
            sortColumns = GetSortedColumns(mainFormatState);
        }
    }
}
