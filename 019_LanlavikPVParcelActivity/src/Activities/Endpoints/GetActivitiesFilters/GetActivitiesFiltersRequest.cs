/*
 * Holds the input for a filtered activity query: paging, sort and an optional start time come from
 * the query string, and the filter criteria come from the JSON body.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.Shared.Requests;
using Microsoft.AspNetCore.Mvc;

namespace Lanlavik.PV.ParcelActivity.Activities.Endpoints.GetActivitiesFilters;

/// <summary>
/// When the query omits them, Page is 1, Limit is 50 and Sort is empty.
/// </summary>
internal sealed record GetActivitiesFiltersRequest(
    [FromBody] GetActivitiesFiltersBusinessRequest BusinessRequest,
    [FromQuery] DateTime? FromDateTime = null,
    [FromQuery] int Page = 1,
    [FromQuery] int Limit = 50,
    [FromQuery] string Sort = "") : IPaginationRequest, ISortRequest;

internal sealed record GetActivitiesFiltersBusinessRequest
{
    public Guid HarvestYearId { get; init; }
    /// <summary>
    /// The id sets start empty rather than null, and duplicate ids in the body collapse into one
    /// entry.
    /// </summary>
    public HashSet<Guid> FieldIds { get; init; } = [];
    public HashSet<Guid> FarmIds { get; init; } = [];
    public HashSet<Guid> OperationIds { get; init; } = [];
    
    public ActionStatuses Status { get; init; }
    
    public HashSet<Guid> ActivityIds { get; init; } = [];
    
}
