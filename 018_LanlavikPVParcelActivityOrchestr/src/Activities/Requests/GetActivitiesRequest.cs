/*
 * Binds an activities query from two HTTP sources: the business filter from the request body, and
 * paging, sorting and an optional start time from the query string.
 */
using Lanlavik.PV.Shared.Requests;
using Microsoft.AspNetCore.Mvc;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Activities.Requests;

public sealed record GetActivitiesRequest : IPaginationRequest, ISortRequest
{
    [FromBody]
    public required GetActivitiesBusinessRequest BusinessRequest { get; init; }

    [FromQuery]
    public DateTime? FromDateTime { get; init; }

    [FromQuery]
    public int Page { get; init; } = 1;

    [FromQuery]
    public int Limit { get; init; } = 50;

    [FromQuery]
    public string Sort { get; init; } = "";
}
