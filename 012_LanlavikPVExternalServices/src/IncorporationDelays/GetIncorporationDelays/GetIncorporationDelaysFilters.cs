/*
 * Filter record for incorporation delay queries, pairing a required DomainId with a visibility
 * setting.
 */
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelays;

public sealed record GetIncorporationDelaysFilters : IVisibilityRequest
{
    public required int          DomainId   { get; init; }
    /// <summary>
    /// Defaults to All when the caller does not set it.
    /// </summary>
    public          VisibilityFilter Visibility { get; init; } = VisibilityFilter.All;
}
