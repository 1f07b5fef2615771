using System;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;

/// <summary>
/// Base class for supply in an activity response
/// </summary>
public abstract record GetActivitySupply
{
    /// <summary>
    /// Supply Id
    /// </summary>
    public required Guid SupplyId { get; init; }

    /// <summary>
    /// Supply Name
    /// </summary>
    public required string SupplyName { get; init; }

    /// <summary>
    /// Supply unity kind enum
    /// </summary>
    public int SupplyUnitKind { get; init; }

    /// <summary>
    /// Supply unit conversion
    /// </summary>
    public decimal SupplyUnitConversion { get; init; }

    /// <summary>
    /// Supply unit symbol
    /// </summary>
    public string? SupplyUnitSymbol { get; init; }

    /// <summary>
    /// Supply category's kind
    /// </summary>
    public int SupplyCategory { get; init; }

    /// <summary>
    /// Supply category family's name
    /// </summary>
    public string? SupplyFamilyName { get; init; }
}
