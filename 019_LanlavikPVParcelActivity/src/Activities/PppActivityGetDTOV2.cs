namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// A plant protection product of an activity (v2).
/// </summary>
public sealed record PppActivityGetDTOV2 : SupplyGetDTOV2
{
    public string? SupplyCode { get; init; }
    public string? SingleIdCode { get; init; }
    public string? TargetCode { get; init; }
    public string? TargetName { get; init; }
    public Guid? TreatmentKindId { get; init; }
    public string? TreatmentKindName { get; init; }
    public string? TreatmentKindCode { get; init; }
    public Guid? ReferentialSupplyId { get; init; }
    public string? ReferentialSupplyName { get; init; }
    public IEnumerable<WorkedFieldPhytoDetailGetDTOV2> ListWorkedFieldDetail { get; init; } = [];
}
