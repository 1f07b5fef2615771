namespace Lanlavik.PV.GeofoliaConsent;

/// <summary>
/// Top of a consent tree (the farm tree or the field tree). A Grant or Revoke here applies to every
/// authorized farm (farm tree) or every field of the harvest year (field tree); None leaves the
/// whole-tree level unchanged. Farm nodes are keyed by farm id.
/// </summary>
public sealed class RootNode
{
    public Action Action { get; init; } = Action.None;

    public Dictionary<Guid, FarmNode> FarmNodes { get; init; } = [];
}
