namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// A fertilizer of an activity (v1).
/// </summary>
public class FertiActivityGetDTOV1 : SupplyGetDTOV1
{
    public Guid? ReferentialId { get; set; }
    public string? ReferentialName { get; set; }
    public List<WorkedFieldFertiDetailGetDTOV1> ListWorkedFieldDetail { get; set; } = [];
}
