/*
 * Carries activity filters and paging, adding field and activity id filters not found on
 * GetActivitiesQuery; only the user id is required.
 */
namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;

public sealed record GetInternalActivitiesQuery
{
    public required Guid AuthenticatedUserId { get; init; }
    /// <summary>
    /// Not required, so an unset harvest year stays Guid.Empty.
    /// </summary>
    public Guid HarvestYearId { get; init; }
    public IEnumerable<Guid> FieldIds { get; init; } = [];
    public IEnumerable<Guid> FarmIds { get; init; } = [];
    public IEnumerable<Guid> OperationIds { get; init; } = [];
    public IEnumerable<Guid> ActivityIds { get; init; } = [];
    public int Status { get; init; }
    public DateTime? FromDateTime { get; init; }
    public int Page { get; init; } = 1;
    public int Limit { get; init; } = 50;
    public string? Sort { get; init; }
}
