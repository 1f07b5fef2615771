namespace Lanlavik.PV.GeofoliaConsent;

/// <summary>
/// A crop of a farm in the field tree. Its action overrides the farm's for the farm's fields of
/// that crop; an empty CropId stands for the fields without crop. Field nodes are keyed by field id.
/// </summary>
public sealed class FarmCropNode
{
    public Guid CropId { get; init; }

    public Action Action { get; init; } = Action.NothingChanged;

    public Dictionary<Guid, FieldNode> FieldNodes { get; init; } = [];
}
