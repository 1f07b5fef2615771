using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds;

/// <summary>
/// Provides typed error creation methods for GetDeletedFieldIdsQuery operations.
/// </summary>
public static class GetDeletedFieldIdsErrors
{
    /// <summary>
    /// Creates an error when the provided DomainId is invalid.
    /// </summary>
    /// <returns>An error indicating domain ID validation failure.</returns>
    public static Error InvalidDomainId() => Error.Validation("DomainId", "Required");

    /// <summary>
    /// Creates an error when access to the DomainId is forbidden.
    /// </summary>
    /// <returns>An error indicating forbidden domain ID access.</returns>
    public static Error ForbiddenDomainId() => Error.Forbidden(
        "Consent.DomainId.Forbidden",
        "The DomainId is not allowed."
    );
}
