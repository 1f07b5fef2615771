// Stand-in for Lanlavik.Data.FormatState.SortedColumn: a column a user sorted a grid on, saved with the grid's format.
namespace Lanlavik.Data.FormatState
{
    public class SortedColumn
    {
        /// <summary>Name of the grid column.</summary>
        public string Name { get; set; }

        /// <summary>Rank of the column among the sorted ones.</summary>
        public int SortOrder { get; set; }

        public SortDirection Direction { get; set; }
    }
}
