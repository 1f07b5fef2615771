namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// A seed or plant of an activity (v1).
/// </summary>
public class SeedPlantActivityGetDTOV1 : SupplyGetDTOV1
{
    public string? SupplyCode { get; set; }
    public List<string> BatchNumbers { get; set; } = [];
    public decimal? Pmg { get; set; }
    public Guid? VarietyReferentialId { get; set; }
    public string? VarietyReferentialName { get; set; }
    public List<WorkedFieldDetailGetDTOV1> ListWorkedFieldDetail { get; set; } = [];
}
