namespace Lanlavik.PV.Shared;

/// <summary>
/// Represents a parameter used for right-checking operations.
/// </summary>
/// <remarks>This class is used to encapsulate the parameters that determine access control or permissions based
/// on rights. It allows for flexibility in specifying whether only the right kind should be checked and provides options
/// for customizing the right level.</remarks>
public class HasRightParameter
{
    /// <summary>
    /// The identifier of the right.
    /// </summary>
    public string? RightId { get; set; }

    /// <summary>
    /// The level of the right.
    /// </summary>
    public int RightKind { get; set; }

    /// <summary>
    /// Determines whether only the right kind should be checked.
    /// </summary>
    public bool IsRightKindOnly { get; set; }
}
