/*
 * Decides whether a strategy filter may pass consent and supplies the forbidden error used when it
 * may not.
 */
namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;

using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

internal static class GetExternalThirdsConsentRules
{
    public static bool IsAllowedConsent(this StrategyFilter filter)
    {
        if (filter is null)
        {
            return false;
        }

        return filter.FilterLoadingLevel switch
        {
            LoadingLevel.Contract => true,
            LoadingLevel.Chantier =>
                (filter.CompanyIds?.Count > 0) ||
                (filter.FarmGroupIds?.Count > 0),
            _ => false,
        };
    }

    public static Error ForbiddenConsent() => Error.Forbidden(
            "Consent.Forbidden",
            "The action cannot be performed because the required consent was not provided.");
}
