/*
 * Treats consent as forbidden unless the filter exists and lists the given domain; a null filter,
 * or a null or empty domain list, forbids.
 */
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices
{
    public static class DomainConsentRules
    {
        public static bool IsForbiddenConsent(
            this StrategyFilter? filter,
            int domainId)
        {
            return filter?.DomainIds is null or { Count: 0 }
                   || filter.DomainIds.Contains(domainId) == false;
        }
    }
}
