using System;
using Lanlavik.PV.Shared.Requests;
using Microsoft.AspNetCore.Mvc;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities.Requests;

/// <summary>
/// Requête permettant de récupérer la liste des champs avec les différents critères après mise à jour de la cartographie
/// </summary>
public sealed record GetFieldFiltersRequest : IPaginationRequest, ISortRequest
{
    /// <summary>
    /// Filters come from the body; the other members bind from the query string.
    /// </summary>
    [FromBody]
    public required GetFieldFiltersBusinessRequest BusinessRequest { get; init; }

    [FromQuery]
    public DateTime? FromDateTime { get; init; }

    /// <summary>
    /// If the query leaves them out, page is 1, limit is 50 and sort is empty.
    /// </summary>
    [FromQuery]
    public int Page { get; init; } = 1;

    [FromQuery]
    public int Limit { get; init; } = 50;

    [FromQuery]
    public string Sort { get; init; } = "";
}
