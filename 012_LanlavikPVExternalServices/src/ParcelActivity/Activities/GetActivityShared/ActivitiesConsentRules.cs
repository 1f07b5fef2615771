/*
 * Decides whether a strategy filter may pass the consent check.
 */
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;

internal static class ActivitiesConsentRules
{
    public static bool IsAllowedConsent(this StrategyFilter? filter)
    {
        if (filter is null)
            return false;

        // Farm level is always allowed, and Field level needs at least one field id. For example,
        // Field with an empty FieldIds list gives false.
        return 
            (filter.FieldIds is not null && filter.FieldIds.Count > 0
            && filter.FilterLoadingLevel is LoadingLevel.Field)
            || filter.FilterLoadingLevel is LoadingLevel.Farm;
    }
}
