/*
 * One page of results with its page number, page size and total count.
 */
namespace PV.GeofoliaConsent.Api.DataAccess;

public class PaginatedResponse<T>
{
    public List<T> Results { get; set; } = new();

    public int Page { get; set; }

    public int Limit { get; set; }

    public int TotalCount { get; set; }
}
