namespace Lanlavik.PV.GeofoliaConsent;

/// <summary>
/// A single field in the field tree; its action overrides every level above it.
/// </summary>
public sealed class FieldNode
{
    public Guid Id { get; init; }

    public Action Action { get; init; } = Action.NothingChanged;
}
