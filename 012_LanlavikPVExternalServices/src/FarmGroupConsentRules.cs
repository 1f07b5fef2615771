using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices
{
    /// <summary>
    /// Concrete rules for farm group-related consent, depending on FilterLoadingLevel.
    /// </summary>
    public static class FarmGroupConsentRules
    {
        /// <summary>
        /// Returns true when the filter does NOT grant consent at farm-group level.
        /// </summary>
        public static bool IsForbiddenFarmGroupConsent(this StrategyFilter filter)
        {
            // A null filter counts as forbidden, so a missing consent never grants access.
            if (filter == null)
                return true; // By default (no filter at all), the strategy is forbidden.

            // Only Farm level grants by default; any LoadingLevel added later falls into the
            // discard arm and is forbidden until it gets its own case.
            return filter.FilterLoadingLevel switch
            {
                // Group only: not allowed.
                LoadingLevel.GroupsOnly => true,

                // Contract: farm-group ids provided but the array is empty => not allowed.
                LoadingLevel.Contract => filter.FarmGroupIds is null
                                         or { Count: 0 },

                // Farm: no farm-group required.
                LoadingLevel.Farm => false,

                // For now, all others: not allowed
                _ => true
            };
        }

        /// <summary>
        /// Standard 403 error for the strategy-farm-group pair.
        /// </summary>
        public static Error ForbiddenConsent() => Error.Forbidden("Consent.Forbidden",
                                                                  "The action cannot be performed because the required consent was not provided.");
    }
}
