namespace Lanlavik.PV.Shared;

/// <summary>
/// Represents a farm object that the connected user has access to, including metadata and unique identifiers for external referencing.
/// </summary>
public class AuthorizedFarm
{
    /// <summary>
    /// The unique identifier for the farm.
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// The name of the farm.
    /// </summary>
    public string FarmName { get; init; }

    /// <summary>
    /// The unique identifier for the farm group to which this farm belongs.
    /// </summary>
    public Guid FarmGroupId { get; init; }

    /// <summary>
    /// The national code associated with the farm.
    /// </summary>
    public string NationalCode { get; init; }
}
