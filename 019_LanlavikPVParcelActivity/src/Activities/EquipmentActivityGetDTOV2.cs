namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// An equipment used on a worked field of an activity (v2).
/// </summary>
public sealed record EquipmentActivityGetDTOV2
{
    public Guid EquipmentId { get; init; }
    public Guid FieldId { get; init; }
    public decimal? Duration { get; init; }
}
