/*
 * Registers the fertilizer query pipeline in the container. The public entry point chains the
 * strategy and handler registrations and returns the same collection, so callers can keep
 * chaining.
 */
using Lanlavik.PV.ExternalServices.Domain.Fertilizers.Abstractions;
using Lanlavik.PV.ExternalServices.Domain.Fertilizers.GetFertilizers;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Domain.Fertilizers;

internal static class DependencyInjection
{
    public static IServiceCollection AddFertilizersConsentBusiness(this IServiceCollection services)
    {
        return services
                .AddFertilizersConsentStrategies()
                .AddFertilizersHandlers();
    }
    
    private static IServiceCollection AddFertilizersConsentStrategies(this IServiceCollection services)
    {
        // Transient, so every resolution gets a fresh strategy whose per-query state is not
        // shared.
        return services
            .AddTransient<IGetFertilizersStrategy, GetFertilizersStrategy>();
    }

    private static IServiceCollection AddFertilizersHandlers(this IServiceCollection services)
    {
        return services
            .AddScoped<IGetFertilizersQueryHandler, GetFertilizersQueryHandler>();
    }
}
