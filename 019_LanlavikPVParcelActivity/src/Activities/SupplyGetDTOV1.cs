namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// What every supply of an activity shows (v1).
/// </summary>
public abstract class SupplyGetDTOV1
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public int SupplyCategory { get; set; }
    public string? FamilyName { get; set; }
    public int SupplyUnitKind { get; set; }
    public decimal SupplyUnitConversion { get; set; }
    public string? SupplyUnitSymbol { get; set; }
}
