using System.Diagnostics.CodeAnalysis;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds;

/// <summary>
/// Contains consent checking rules for GetDeletedFieldIds Query operations.
/// </summary>
internal static class GetDeletedFieldIdsConsentRules
{
    /// <summary>
    /// Checks if the consent filter indicates a forbidden domain ID scenario.
    /// </summary>
    /// <param name="filter">The strategy filter from consent tool.</param>
    /// <param name="domainId">The domain ID being checked.</param>
    /// <returns>True if the domain ID scenario is forbidden, false otherwise.</returns>
    public static bool IsForbiddenConsent(
        this StrategyFilter? filter,
        int domainId
    ) => filter?.DomainIds?.Count is null or 0 || !filter.DomainIds.Contains(domainId);
}
