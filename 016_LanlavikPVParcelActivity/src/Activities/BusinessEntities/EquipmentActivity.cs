namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// The equipment data of an activity.
/// </summary>
public sealed record EquipmentActivity
{
    /// <summary>
    /// Gets the Id of the equipment linked to this activity.
    /// </summary>
    public required Guid EquipmentId { get; init; }

    /// <summary>
    /// Gets the Id of the field this activity applies.
    /// </summary>
    public required Guid FieldId { get; init; }

    /// <summary>
    /// Gets the duration of the activity.
    /// </summary>
    public decimal? Duration { get; init; }
}
