/*
 * Builds the errors that the single external third query returns: validation errors keyed by field
 * name, a not-found error with a fixed code, and a forbidden-consent error taken from the shared
 * consent rules.
 */
namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThird;

using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;
using Lanlavik.PV.Shared.ErrorHandler;

internal static class GetExternalThirdErrors
{
    public static Error InvalidExternalThirdId()
        => Error.Validation("ExternalThirdId", "ExternalThirdId must be not empty.");

    public static Error InvalidDomainId()
        => Error.Validation("DomainId", "DomainId must be greater than 0.");

    public static Error ForbiddenConsent()
        => GetExternalThirdsConsentRules.ForbiddenConsent();

    public static Error ExternalThirdNotFound()
        => Error.NotFound("EXTERNAL_THIRD_NOT_FOUND", "The requested external third does not exist.");
}
