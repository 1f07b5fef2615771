/*
 * Immutable harvest product record; the compiler rejects an object initializer that leaves out any
 * required property.
 */
using System;

namespace Lanlavik.PV.ExternalServices.Harvests;

public sealed record GetHarvestProductResponse
{
    public required Guid    Id                 { get; init; }
    public required string  Name               { get; init; }
    public required int     BotanicalSpeciesId { get; init; }
    public required int     Kind               { get; init; }
    public required Guid    UnitId             { get; init; }
    /// <summary>
    /// Optional, so it stays null when not set.
    /// </summary>
    public          bool?   IsVisible          { get; init; }
}
