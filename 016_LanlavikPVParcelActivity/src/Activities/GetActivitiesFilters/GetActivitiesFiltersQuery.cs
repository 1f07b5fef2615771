using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivitiesFilters;

/// <summary>
/// Activities of the domain matching the filters, one page of them. UserId and DomainId come from the caller's claims.
/// </summary>
public sealed record GetActivitiesFiltersQuery : IQuery<IPaginationOffset<Activity>>, IPaginationRequest, ISortRequest
{
    public Guid UserId { get; init; }

    public int DomainId { get; init; }

    public HashSet<Guid> FieldIds { get; init; } = [];

    public HashSet<Guid>? FarmIds { get; init; } = [];

    public Guid? HarvestYearId { get; init; }

    public HashSet<Guid>? OperationIds { get; init; } = [];

    public ActionStatuses Status { get; init; }

    public HashSet<Guid> ActivityIds { get; init; } = [];

    public DateTime? FromDateTime { get; init; }

    public int Page { get; init; } = 1;

    public int Limit { get; init; } = 50;

    public string? Sort { get; init; }
}
