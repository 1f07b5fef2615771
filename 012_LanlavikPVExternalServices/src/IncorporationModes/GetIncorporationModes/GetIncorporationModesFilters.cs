/*
 * Immutable filter record in which DomainId must be set, and Visibility falls back to
 * VisibilityOnly when the initializer leaves it out.
 */
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationModes;

public sealed record GetIncorporationModesFilters : IVisibilityRequest
{
    public required int DomainId { get; init; }

    public VisibilityFilter Visibility { get; init; }= VisibilityFilter.VisibilityOnly;
}
