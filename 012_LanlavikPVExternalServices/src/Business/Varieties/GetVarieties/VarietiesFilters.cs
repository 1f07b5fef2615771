/*
 * Holds just the paging and sorting values of a variety list query, without its user, domain and
 * contract fields.
 */
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Business.Varieties.GetVarieties;

public sealed record VarietiesFilters : IPaginationRequest, ISortRequest
{
    /// <summary>
    /// Copies the values unchanged, so a query left at its defaults gives page 1, limit 50 and an
    /// empty sort.
    /// </summary>
    internal static VarietiesFilters Create(GetVarietiesQuery query)
    {
        return new VarietiesFilters()
        {
            Page = query.Page, 
            Limit = query.Limit,
            Sort = query.Sort
        };
    }

    public int Page { get; init; } = 1;
    public int Limit { get; init; } = 50;
    public string Sort { get; init; } = string.Empty;
}
