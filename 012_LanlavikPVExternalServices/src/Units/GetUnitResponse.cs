using System;

namespace Lanlavik.PV.ExternalServices.Units;

/// <summary>
/// Represents a Unit structure.
/// </summary>
public sealed record GetUnitResponse
{
    /// <summary>
    /// Gets Unit Id.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// Gets Unit Name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets Symbol.
    /// </summary>
    public required string Symbol { get; init; }

    /// <summary>
    /// Gets Unit Family.
    /// </summary>
    public required string UnitFamily { get; init; }

    /// <summary>
    /// Gets Reference Ratio.
    /// </summary>
    public required decimal ReferenceUnitRatio { get; init; }

    /// <summary>
    /// Gets Reference Unit Symbol.
    /// </summary>
    public string ReferenceUnitSymbol { get; init; }

    /// <summary>
    /// Gets Field Availability.
    /// </summary>
    public bool FieldAvailabilty { get; init; }

    /// <summary>
    /// Gets Input Availability.
    /// </summary>
    public bool InputAvailability { get; init; }

    /// <summary>
    /// Gets Harvest Availability.
    /// </summary>
    public bool HarvestAvailability { get; init; }

    /// <summary>
    /// Gets Edi Code.
    /// </summary>
    public string EdiCode { get; init; }

    /// <summary>
    /// Gets Domain.
    /// </summary>
    public required int DomainId { get; init; }
}
