/*
 * Immutable result record in which only Id must be set; Name and ReferenceId may stay null, and
 * IsVisible defaults to false.
 */
namespace Lanlavik.PV.ExternalServices.IncorporationDelays;

public sealed record GetIncorporationDelayResponse
{
    public required Guid Id { get; init; }
    public string? Name { get; init; }
    public Guid? ReferenceId { get; init; }
    public bool IsVisible { get; init; }
}
