namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// A seed or plant of an activity (v2).
/// </summary>
public sealed record SeedPlantActivityGetDTOV2 : SupplyGetDTOV2
{
    public string? SupplyCode { get; init; }
    public IEnumerable<string> BatchNumbers { get; init; } = [];
    public decimal? Pmg { get; init; }
    public Guid? VarietyReferentialId { get; init; }
    public string? VarietyReferentialName { get; init; }
    public Guid VarietyId { get; init; }
    public IEnumerable<WorkedFieldDetailGetDTOV2> ListWorkedFieldDetail { get; init; } = [];
}
