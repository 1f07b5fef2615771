/*
 * A domain is forbidden unless the filter's DomainIds contain it; a null filter or a null or empty
 * list forbids every domain.
 */
using System.Linq;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds;

internal static class GetDeletedActivityIdsConsentRules
{
    public static bool IsForbiddenConsent(this StrategyFilter filter, int domainId) =>
        filter?.DomainIds is null or [] || !filter.DomainIds.Contains(domainId);
}
