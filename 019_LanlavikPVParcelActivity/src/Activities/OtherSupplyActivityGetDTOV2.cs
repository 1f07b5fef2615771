namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// An other supply of an activity (v2).
/// </summary>
public sealed record OtherSupplyActivityGetDTOV2 : SupplyGetDTOV2
{
    public Guid? ReferentialSupplyId { get; init; }
    public string? ReferentialSupplyName { get; init; }
    public IEnumerable<WorkedFieldDetailGetDTOV2> ListWorkedFieldDetail { get; init; } = [];
}
