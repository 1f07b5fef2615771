/*
 * Registers the seed-plant strategy and query handler in the DI container.
 * AddSeedPlantsConsentBusiness is the single public entry point, and it chains the two private
 * registrations.
 */
using Lanlavik.PV.ExternalServices.Domain.SeedPlants.Abstractions;
using Lanlavik.PV.ExternalServices.Domain.SeedPlants.GetSeedPlants;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Domain.SeedPlants;

internal static class DependencyInjection
{
    public static IServiceCollection AddSeedPlantsConsentBusiness(this IServiceCollection services)
    {
        return services
            .AddSeedPlantsConsentStrategies()
            .AddSeedPlantsHandlers();
    }

    /// <summary>
    /// Transient lifetime gives every resolution a new strategy, so state stored by Initialize is
    /// not shared between separately resolved instances.
    /// </summary>
    private static IServiceCollection AddSeedPlantsConsentStrategies(this IServiceCollection services)
        => services
            .AddTransient<IGetSeedPlantsStrategy, GetSeedPlantsStrategy>();

    /// <summary>
    /// Register commands and queries handlers from this assembly to the DI container.
    /// </summary>
    /// <param name="services">The <see cref="IServiceCollection"/>.</param>
    /// <returns>The <see cref="IServiceCollection"/>.</returns>
    private static IServiceCollection AddSeedPlantsHandlers(this IServiceCollection services)
        => services
            .AddScoped<IGetSeedPlantsQueryHandler, GetSeedPlantsQueryHandler>();
}
