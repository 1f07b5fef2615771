namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// A farm labour working on a field of an activity (v2).
/// </summary>
public sealed record ActivityFarmLaborDTOV2
{
    public Guid FarmLaborId { get; init; }
    public Guid FieldId { get; init; }
    public decimal? Duration { get; init; }
}
