namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// A fertilizer of an activity (v2).
/// </summary>
public sealed record FertiActivityGetDTOV2 : SupplyGetDTOV2
{
    public Guid? ReferentialSupplyId { get; init; }
    public string? ReferentialSupplyName { get; init; }
    public IEnumerable<WorkedFieldFertiDetailGetDTOV2> ListWorkedFieldDetail { get; init; } = [];
}
