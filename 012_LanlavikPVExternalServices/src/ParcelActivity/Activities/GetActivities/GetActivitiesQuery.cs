/*
 * Immutable request for one page of activities for a harvest year, answered with offset-paged
 * GetActivityResponse items. Members marked required must be set when the record is created, and
 * the rest fall back to defaults.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivities;

public sealed record GetActivitiesQuery
    : IQuery<IPaginationOffset<GetActivityResponse>>,
        IHaveContractCode,
        IObjectParameter
{
    public required int DomainId { get; init; }
    public required Guid AuthenticatedUserId { get; init; }
    public required Guid HarvestYearId { get; init; }
    public required string ContractCode { get; init; }
    /// <summary>
    /// Id filters default to empty sequences rather than null, so they can be enumerated without
    /// null checks.
    /// </summary>
    public IEnumerable<Guid> FarmIds { get; init; } = [];
    public IEnumerable<Guid> OperationIds { get; init; } = [];
    public int Status { get; init; }
    public DateTime? FromDateTime { get; init; }
    /// <summary>
    /// Unless set, a request asks for the first page of 50 items.
    /// </summary>
    public int Page { get; init; } = 1;
    public int Limit { get; init; } = 50;
    public string? Sort { get; init; }
}
