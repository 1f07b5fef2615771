/*
 * An immutable support record, keyed by Id and domain, that lists its action supports and plots.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

public sealed record SupportDTO
{
    public Guid Id { get; init; }
    public int SupportKindId { get; init; }
    public int DomainId { get; init; }

    /// <summary>
    /// Unlike the ActionSupportDTO collections, these are declared non-nullable and default to
    /// empty.
    /// </summary>
    public IReadOnlyCollection<ActionSupportDTO> ActionSupports { get; init; } = [];
    public IReadOnlyCollection<PlotDTO> Plots { get; init; } = [];
}
