namespace Lanlavik.PV.ExternalServices.Motivation;

/// <summary>
/// Represents a response for getting a motivation.
/// </summary>
public sealed record GetMotivationResponse
{
    /// <summary>
    /// Gets the identifier of the motivation.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// Gets the name of the motivation.
    /// </summary>
    public required string Name { get; init; }
}
