/*
 * Registers the single-unit and unit-list read pipelines: the public entry chains the strategy and
 * handler registrations onto the same collection and returns it so callers can keep chaining.
 */
using Lanlavik.PV.ExternalServices.Units.Abstractions;
using Lanlavik.PV.ExternalServices.Units.GetUnit;
using Lanlavik.PV.ExternalServices.Units.GetUnits;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Units;

internal static class DependencyInjection
{
    public static IServiceCollection AddUnitsConsentBusiness(this IServiceCollection services)
    {
        return services
            .AddUnitsConsentStrategies()
            .AddUnitsHandlers();
    }

    private static IServiceCollection AddUnitsConsentStrategies(this IServiceCollection services)
    {
        // strategies
        services.AddTransient<IGetUnitStrategy, GetUnitStrategy>();
        services.AddTransient<IGetUnitsStrategy, GetUnitsStrategy>();
        return services;
    }

    private static IServiceCollection AddUnitsHandlers(this IServiceCollection services)
    {
        // Handlers
        services.AddScoped<IGetUnitQueryHandler, GetUnitQueryHandler>();
        services.AddScoped<IGetUnitsQueryHandler, GetUnitsQueryHandler>();
        return services;
    }
}
