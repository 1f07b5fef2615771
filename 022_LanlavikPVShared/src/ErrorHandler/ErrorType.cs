namespace Lanlavik.PV.Shared.ErrorHandler;

/// <summary>
/// Kind of an <see cref="Error"/>; <see cref="PVServiceProviderController"/> and
/// <see cref="ResultExtensions"/> turn it into the HTTP status of the problem answer.
/// </summary>
public enum ErrorType
{
    /// <summary>500</summary>
    Failure = 0,

    /// <summary>400</summary>
    Validation = 1,

    /// <summary>404</summary>
    NotFound = 2,

    /// <summary>409</summary>
    Conflict = 3,

    /// <summary>422, a business rule refused the request.</summary>
    Business = 4,

    /// <summary>401</summary>
    Unauthorized = 5,

    /// <summary>403</summary>
    Forbidden = 6,

    /// <summary>422, read from the status of a called service.</summary>
    UnprocessableEntity = 7
}
