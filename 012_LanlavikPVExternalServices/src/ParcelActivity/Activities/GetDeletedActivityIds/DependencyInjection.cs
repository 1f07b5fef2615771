/*
 * Registers the deleted-activity-ids strategy factory as a singleton and the strategy as
 * transient. Each resolution of the strategy therefore gives a fresh instance, and its stored
 * query is not shared between requests.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds;

internal static class DependencyInjection
{
    internal static IServiceCollection AddGetDeletedActivityIdsConsentStrategies(this IServiceCollection services)
    {
        return services
            .AddSingleton<IGetDeletedActivityIdsQueryStrategyFactory,
                GetDeletedActivityIdsQueryStrategyFactory>()
            .AddTransient<IGetDeletedActivityIdsQueryStrategy, GetDeletedActivityIdsQueryStrategy>();
    }
}
