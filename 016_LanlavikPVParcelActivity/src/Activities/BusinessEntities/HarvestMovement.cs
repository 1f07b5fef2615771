/*
 * Immutable record of a harvested quantity on a field, carrying its unit's id, kind, symbol and
 * reference ratio alongside the amount.
 */
using Lanlavik.PV.ParcelActivity.Activities.Enums;

namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

public sealed record HarvestMovement
{
    public Guid Id { get; init; }
    public string? Code { get; init; }
    /// <summary>
    /// Null when the movement has no external third party.
    /// </summary>
    public Guid? ExternalThirdPartyId { get; init; }
    public Guid HarvestProductId { get; init; }
    public decimal Quantity { get; init; }
    public Guid UnitId { get; init; }
    
    public UnitKinds UnitKind { get; init; }
    public string? UnitSymbol { get; init; }
    public decimal ReferenceUnitRatio { get; init; }
    public Guid FieldId { get; init; }
}
