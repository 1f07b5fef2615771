/*
 * Registers the activity query strategies: both strategy factories as singletons and the
 * strategies they build as transients, so each resolution yields a new strategy holding its own
 * query state. The deleted-activity-id strategies are added by the chained extension.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivities.Abstractions;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivities;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity.Abstractions;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities;

internal static class DependencyInjection
{
    private static IServiceCollection AddActivityConsentStrategies(this IServiceCollection services)
    {
        return services
            .AddSingleton<IGetActivityQueryStrategyFactory, GetActivityQueryStrategyFactory>()
            .AddTransient<IGetActivityQueryStrategy, GetActivityQueryStrategy>()
            .AddSingleton<IGetActivitiesQueryStrategyFactory, GetActivitiesQueryStrategyFactory>()
            .AddTransient<IGetActivitiesQueryStrategy, GetActivitiesQueryStrategy>()
            .AddGetDeletedActivityIdsConsentStrategies();
    }

    /// <summary>
    /// Entry point for this module; it only delegates to the private registration, which returns
    /// the same collection so calls can be chained.
    /// </summary>
    internal static IServiceCollection AddActivityConsentBusiness(this IServiceCollection services)
    {
        return services.AddActivityConsentStrategies();
    }
}
