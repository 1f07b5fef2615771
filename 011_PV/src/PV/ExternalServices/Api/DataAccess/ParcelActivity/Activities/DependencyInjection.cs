/*
 * Registers the three internal activity adapters as scoped services. Each abstraction from the
 * activity modules is bound to an implementation here that reads from the parcel-activity HTTP
 * API. The method returns the same collection, so further registrations can be chained onto it.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity.Abstractions;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using PV.ExternalServices.Api.DataAccess.ParcelActivity.Activities.GetActivities;

namespace PV.ExternalServices.Api.DataAccess.ParcelActivity.Activities;

internal static class DependencyInjection
{
    internal static IServiceCollection AddActivityAdapters(this IServiceCollection services)
    {
        // Scoped lifetime gives one adapter per DI scope. The list interface maps to
        // GetInternalActivitiesQueryAdapter, whose name does not follow the others' pattern.
        return services.AddScoped<IGetInternalActivityAdapter, GetInternalActivityAdapter>()
            .AddScoped<IGetInternalActivitiesAdapter, GetInternalActivitiesQueryAdapter>()
            .AddScoped<IGetInternalDeletedActivityIdsAdapter, GetInternalDeletedActivityIdsAdapter>();
    }
}
