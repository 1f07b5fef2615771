namespace Lanlavik.PV.ParcelActivity.Adapters.Entities;

/// <summary>
/// Operation
/// </summary>
public sealed record Operation
{
    /// <summary>
    /// Required init-only: an initializer omitting Id, Name, KindId or SupportKindId won't compile;
    /// reference fields may stay null.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// Operation name
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Kind id (activity_kind or harvest_kind or storage_kind)
    /// </summary>
    public required int KindId { get; init; }

    /// <summary>
    /// Support id (activity_support or harvest_kind or storage_end)
    /// </summary>
    public required int SupportKindId { get; init; }

    /// <summary>
    /// Support item kind id (crop_area or crop_group or destination)
    /// </summary>
    public Guid? ReferenceId { get; init; }

    /// <summary>
    /// Support item kind label (crop_area or crop_group or destination)
    /// </summary>
    public string? ReferenceName { get; init; }

    /// <summary>
    /// Optional label, null unless set; still part of record value equality.
    /// </summary>
    public string? KindName { get; init; }
}
