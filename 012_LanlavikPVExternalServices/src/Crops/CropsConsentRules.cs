/*
 * Decides domain consent: it is forbidden unless the filter exists, lists domains and contains the
 * given one.
 */
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Crops;

public static class CropsConsentRules
{
    public static bool IsForbiddenConsent(this StrategyFilter filter, int domainId)
    {
        return filter?.DomainIds?.Any() != true
               || !filter.DomainIds.Contains(domainId);
    }
}
