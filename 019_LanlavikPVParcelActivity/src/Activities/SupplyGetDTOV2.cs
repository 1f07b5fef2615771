namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// What every supply of an activity shows (v2).
/// </summary>
public abstract record SupplyGetDTOV2
{
    public Guid SupplyId { get; init; }
    public string? SupplyName { get; init; }
    public int SupplyUnitKind { get; init; }
    public decimal? SupplyUnitConversion { get; init; }
    public string? SupplyUnitSymbol { get; init; }
    public int SupplyCategory { get; init; }
    public string? SupplyFamilyName { get; init; }
}
