// Stand-in for the maker's framework class Lanlavik.Data.FormatState.ExtendedDataGridColumnFormatState: the saved state of a grid
// column: width, position, visibility and sort.
using System.ComponentModel;

namespace Lanlavik.Data.FormatState
{
    public class ExtendedDataGridColumnFormatState : FormatStateElementBase
    {
        public double Width { get; set; }

        public int Order { get; set; }

        public bool IsVisible { get; set; }

        /// <summary>Rank of the column among the sorted ones.</summary>
        public int SortOrder { get; set; }

        /// <summary>Null when the grid is not sorted on the column.</summary>
        public ListSortDirection? SortDirection { get; set; }
    }
}
