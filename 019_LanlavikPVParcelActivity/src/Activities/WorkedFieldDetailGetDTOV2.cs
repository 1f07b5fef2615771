namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// Dose and quantity of a supply on one worked field (v2).
/// </summary>
public record WorkedFieldDetailGetDTOV2
{
    public Guid FieldId { get; init; }
    public decimal Dose { get; init; }
    public decimal? Quantity { get; init; }
}
