namespace Lanlavik.PV.GeofoliaConsent;

/// <summary>
/// A farm of a consent tree. Its action overrides the root's for this farm (farm tree) or for the
/// farm's fields (field tree); crop nodes are keyed by crop id.
/// </summary>
public sealed class FarmNode
{
    public Guid Id { get; init; }

    public Action Action { get; init; } = Action.NothingChanged;

    public Dictionary<Guid, FarmCropNode> FarmCropNodes { get; init; } = [];
}
