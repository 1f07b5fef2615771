namespace Lanlavik.PV.ExternalServices.IncorporationModes;

/// <summary>
/// Contains incorporation mode details, as the Id, Name, IsVisible and ReferenceId.
/// </summary>
public sealed record GetIncorporationModeResponse
{
    /// <summary>
    /// Incorporation Mode Id
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// Incorporation Mode Name
    /// </summary>
    public string? Name { get; init; }

    /// <summary>
    /// Reference Id
    /// </summary>
    public Guid? ReferenceId { get; init; }

    /// <summary>
    /// Is Visible - Value that indicates if incorporation mode should be visible
    /// </summary>
    public bool IsVisible { get; init; }
}
