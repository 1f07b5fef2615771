using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;

internal static class GetEquipmentsConsentRules
{
    /// <summary>
    /// Consent is granted when the user's load level is WF (WorkingFarm),
    /// or when it is CO (Corporation) and the filter carries an explicit scope (company IDs or farm group IDs).
    /// </summary>
    public static bool IsAllowedConsent(this StrategyFilter? filter)
    {
        // A missing filter always denies consent.
        if (filter is null)
        {
            return false;
        }

        if (filter.FilterLoadingLevel is LoadingLevel.Corporation)
        {
            // Null or empty lists deny, since a null Count compares as false. Example: CompanyIds
            // empty and FarmGroupIds [7] is allowed.
            return filter.CompanyIds?.Count > 0 || filter.FarmGroupIds?.Count > 0;
        }

        // Any level other than Corporation or WorkingFarm is denied.
        return filter.FilterLoadingLevel is LoadingLevel.WorkingFarm;
    }

    public static Error ForbiddenConsent() => Error.Forbidden(
        code: "Consent.Forbidden",
        description: "The action cannot be performed because the required consent was not provided."
    );
}
