/*
 * Request filtering crops by harvest year and, optionally, by a set of farms.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities.Requests;

public record GetCropsFiltersRequest
{
    public Guid HarvestYearId { get; init; }

    public HashSet<Guid>? FarmIds { get; init; }
}
