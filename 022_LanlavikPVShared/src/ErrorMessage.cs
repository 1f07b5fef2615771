namespace Lanlavik.PV.Shared;

/// <summary>
/// Error messages
/// </summary>
public static class ErrorMessage
{
    /// <summary>
    /// The identifier cannot be empty.
    /// </summary>
    public static readonly string IdentifierNotEmpty = "The identifier cannot be empty.";

    /// <summary>
    /// User don't have right to access the method.
    /// </summary>
    public static readonly string NoPermission = "You don’t have permission to access this resource.";
}
