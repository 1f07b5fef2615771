using System;
using System.Collections.Generic;

using Lanlavik.PV.ParcelActivity.Orchestrator.Activities.Enums;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Activities.Requests;

/// <summary>
///     Request to find activities from the business.
/// </summary>
public sealed record GetActivitiesBusinessRequest
{
    #region NotNull

    /// <summary>
    /// Gets the year of concerned harvests.
    /// </summary>
    public Guid HarvestYearId { get; init; }

    /// <summary>
    /// Gets the fields of the activities.
    /// </summary>
    public HashSet<Guid> FieldIds { get; init; } = [];

    /// <summary>
    /// Gets the farms of the activities.
    /// </summary>
    public HashSet<Guid> FarmIds { get; init; } = [];

    /// <summary>
    /// Gets the operations of the activities.
    /// </summary>
    public HashSet<Guid> OperationIds { get; init; } = [];

    /// <summary>
    /// Gets the status of the activities.
    /// </summary>
    public ActionStatuses Status { get; init; }

    /// <summary>
    /// Gets the identifiers of the activities.
    /// </summary>
    public HashSet<Guid> ActivityIds { get; init; } = [];

    #endregion
}
