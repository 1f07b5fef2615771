namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

/// <summary>
/// Filters of the crops per farm: one harvest year, the farms asked for.
/// </summary>
public sealed record GetCropsFilters
{
    public Guid HarvestYearId { get; init; }

    public HashSet<Guid> FarmIds { get; init; } = [];
}
