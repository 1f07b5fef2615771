/*
 * Registers the cities read path: the list and single-city strategies as transient services and
 * their query handlers as scoped ones. AddCitiesConsentBusiness chains both private helpers and
 * returns the same collection.
 */
using Lanlavik.PV.ExternalServices.Cities.Abstractions;
using Lanlavik.PV.ExternalServices.Cities.GetCities;
using Lanlavik.PV.ExternalServices.Cities.GetCity;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Cities;

internal static class DependencyInjection
{
    public static IServiceCollection AddCitiesConsentBusiness(this IServiceCollection services)
    {
        return services.AddCitiesConsentStrategies().AddCitiesHandlers();
    }

    private static IServiceCollection AddCitiesConsentStrategies(this IServiceCollection services)
    {
        // Transient registration gives each handler its own strategy instance, which matters
        // because a strategy keeps the query passed to Initialize as instance state.
        return services.AddTransient<IGetCitiesStrategy, GetCitiesStrategy>()
            .AddTransient<IGetCityStrategy, GetCityStrategy>();
    }

    private static IServiceCollection AddCitiesHandlers(this IServiceCollection services)
    {
        return services.AddScoped<IGetCitiesQueryHandler, GetCitiesQueryHandler>()
            .AddScoped<IGetCityQueryHandler, GetCityQueryHandler>();
    }
}
