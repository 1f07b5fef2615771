/*
 * Builds the errors returned by the list query. Bad Sort or DomainId values give validation errors
 * keyed by the query property name, and denied consent gives the error defined by the shared
 * consent rules.
 */
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds;

internal static class GetExternalThirdsErrors
{
    public static Error InvalidSort()
        => Error.Validation(nameof(GetExternalThirdsQuery.Sort), "Invalid format for 'Sort' parameter. See the documentation for the expected format.");

    public static Error InvalidDomainId()
        => Error.Validation(nameof(GetExternalThirdsQuery.DomainId), "DomainId must be greater than 0.");

    public static Error ForbiddenConsent()
        => GetExternalThirdsConsentRules.ForbiddenConsent();
}
