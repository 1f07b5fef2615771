namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// An other supply of an activity (v1).
/// </summary>
public class OtherSupplyActivityGetDTOV1 : SupplyGetDTOV1
{
    public Guid? ReferentialId { get; set; }
    public string? ReferentialName { get; set; }
    public List<WorkedFieldDetailGetDTOV1> ListWorkedFieldDetail { get; set; } = [];
}
