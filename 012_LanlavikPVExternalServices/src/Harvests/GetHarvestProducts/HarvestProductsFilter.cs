/*
 * Holds a domain's paging and sort values, defaulting to page 1, limit 50 and no sort.
 */
namespace Lanlavik.PV.ExternalServices.Harvests.GetHarvestProducts;

public record HarvestProductsFilter
{
    public required int DomainId { get; init; }

    public int Page { get; init; } = 1;

    public int Limit { get; init; } = 50;

    public string Sort { get; init; } = string.Empty;
}
