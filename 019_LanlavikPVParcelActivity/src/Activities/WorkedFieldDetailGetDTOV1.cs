namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// Dose and quantity of a supply on one worked field (v1).
/// </summary>
public class WorkedFieldDetailGetDTOV1
{
    public Guid FieldId { get; set; }
    public decimal Dose { get; set; }
    public decimal Quantity { get; set; }
}
