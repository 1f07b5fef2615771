/*
 * Holds one page of items plus paging totals, and can be built from an offset pagination source.
 */
namespace Lanlavik.PV.Shared;

public record PaginatedResult<T>(IReadOnlyCollection<T> Items, int TotalItemCount, int PageSize, int CurrentPage)
{
    public PaginatedResult(Pagination.IPaginationOffset<T> items) : this(items.Results, items.Total, items.Limit, items.Page)
    {

    }
}
