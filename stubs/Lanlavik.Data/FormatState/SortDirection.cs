// Stand-in for Lanlavik.Data.FormatState.SortDirection: direction of a sorted grid column.
namespace Lanlavik.Data.FormatState
{
    public enum SortDirection
    {
        ASC,
        DESC,
        Ascending = ASC,
        Descending = DESC,
        Asc = ASC,
        Desc = DESC,
        Decending = DESC
    }
}
