namespace Lanlavik.PV.Shared;

/// <summary>
/// Represents a parameter used for right-checking operations.
/// </summary>
/// <remarks>This class is used to encapsulate the parameters that determine access control or permissions based
/// on rights. It allows for flexibility in specifying whether only the right kind should be checked and provides options
/// for customizing the right level.</remarks>
public class HasRightParameterWithErrorMessage
{
    /// <summary>
    /// The standard parameter for right with error message.
    /// </summary>
    public HasRightParameter? HasRightParameter { get; set; }

    /// <summary>
    /// The error message.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// The error code.
    /// </summary>
    public string? ErrorCode { get; set; }
}
