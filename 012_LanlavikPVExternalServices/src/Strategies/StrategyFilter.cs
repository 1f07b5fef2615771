using System;
using System.Collections.Generic;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Strategies;

/// <summary>
/// Represents a filter used to determine which entities are included when a strategy is executed.
/// </summary>
public class StrategyFilter
{
    /// <summary>
    /// Gets the collection of company IDs to filter by.
    /// </summary>
    public IReadOnlyList<Guid>? CompanyIds { get; init; }

    /// <summary>
    /// Gets the collection of domain IDs to filter by.
    /// </summary>
    public IReadOnlyList<int>? DomainIds { get; init; }

    /// <summary>
    /// Gets the farm group IDs to filter by. If set to null, no filtering will be applied.
    /// </summary>
    public IReadOnlyList<Guid>? FarmGroupIds { get; init; }

    /// <summary>
    /// Gets the collection of farm IDs to filter by.
    /// </summary>
    public IReadOnlyList<Guid>? FarmIds { get; init; }

    /// <summary>
    /// Gets the collection of field IDs to filter by. If set to null, no filtering will be applied.
    /// </summary>
    public IReadOnlyList<Guid>? FieldIds { get; init; }

    /// <summary>
    /// Gets the level of loading for filtering operations.
    /// </summary>
    public LoadingLevel FilterLoadingLevel { get; init; }

    /// <summary>
    /// Checks if the filter is empty. An empty filter means that there
    /// is nothing to load so no request is needed.
    /// </summary>
    /// <returns>True if the filter is empty, false otherwise.</returns>
    public bool IsEmpty()
    {
        // Empty means basic loading with every ID list either null or holding zero items; a null
        // list and an empty list count the same here.
        return FilterLoadingLevel == LoadingLevel.Basic
               && CompanyIds is not { Count: > 0 }
               && DomainIds is not { Count: > 0 }
               && FarmGroupIds is not { Count: > 0 }
               && FarmIds is not { Count: > 0 }
               && FieldIds is not { Count: > 0 };
    }
}
