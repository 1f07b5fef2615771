using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices
{
    /// <summary>
    /// Concrete rules for farm-related consent, depending on FilterLoadingLevel.
    /// </summary>
    public static class FarmConsentRules
    {
        /// <summary>
        /// Returns true when the filter does NOT grant consent at farm level.
        /// </summary>
        public static bool IsForbiddenFarmConsent(
            this StrategyFilter filter,
            Guid farmId)
        {
            // Farm level allows every farm id without checking any list.
            if (filter.FilterLoadingLevel == LoadingLevel.Farm)
                return false;

            // If the strategy is defined at contract level: restriction on the list
            if (filter.FilterLoadingLevel == LoadingLevel.Contract)
            {
                // At Contract level both a null and an empty FarmIds list forbid, so an empty list
                // never means all farms; otherwise the farm must be in the list.
                return filter.FarmIds is null or { Count: 0 }
                       || filter.FarmIds.Contains(farmId) == false;
            }

            // Any other loading level is forbidden.
            return true;
        }
    }
}
