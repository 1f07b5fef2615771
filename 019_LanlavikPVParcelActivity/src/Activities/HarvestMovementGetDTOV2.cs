namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// A harvest movement of an activity (v2).
/// </summary>
public sealed record HarvestMovementGetDTOV2
{
    public Guid Id { get; init; }
    public string? Code { get; init; }
    public Guid? ExternalThirdPartyId { get; init; }
    public Guid HarvestProductId { get; init; }
    public decimal Quantity { get; init; }
    public Guid FieldId { get; init; }
    public int UnitKind { get; init; }
    public string? UnitSymbol { get; init; }
    public decimal UnitConversion { get; init; }
}
