namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// A plant protection product of an activity (v1).
/// </summary>
public class PppActivityGetDTOV1 : SupplyGetDTOV1
{
    public string? SupplyCode { get; set; }
    public string? SingleIdCode { get; set; }
    public string? TargetCode { get; set; }
    public string? TargetName { get; set; }
    public Guid? TreatmentKindId { get; set; }
    public string? TreatmentKindName { get; set; }
    public string? TreatmentKindCode { get; set; }
    public Guid? ReferentialId { get; set; }
    public string? ReferentialName { get; set; }
    public List<WorkedFieldDetailGetDTOV1> ListWorkedFieldDetail { get; set; } = [];
}
