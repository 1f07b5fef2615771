using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.SeedPlants;

/// <summary>
/// Filters sent to the seeds and plants referential: paging, sort, change date and the farm groups
/// with their attachment levels.
/// </summary>
public record SeedPlantsFilters : IPaginationRequest, ISortRequest
{
    public int Page { get; init; } = 1;

    public int Limit { get; init; } = 50;

    public string Sort { get; init; } = string.Empty;

    public string? FromDateTime { get; init; }

    public IEnumerable<Guid>? FarmGroupIds { get; init; }

    public LoadingLevel DomainAttachmentLevel { get; init; }

    public LoadingLevel FarmGroupAttachmentLevel { get; init; }
}
