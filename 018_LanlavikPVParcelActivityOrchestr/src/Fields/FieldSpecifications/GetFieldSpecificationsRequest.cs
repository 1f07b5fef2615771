using Lanlavik.PV.Shared.Requests;
using Microsoft.AspNetCore.Mvc;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields.FieldSpecifications;

/// <summary>
/// Paging and sort of a field's specifications, read from the query string and handed on to the
/// ParcelActivity API (its GetFieldSpecificationRequest). Defaults to page 1, a limit of 50 and an
/// empty sort.
/// </summary>
public sealed record GetFieldSpecificationsRequest : IPaginationRequest, ISortRequest
{
    [FromQuery]
    public int Page { get; init; } = 1;

    [FromQuery]
    public int Limit { get; init; } = 50;

    [FromQuery]
    public string Sort { get; init; } = "";
}
