/*
 * Registers the motivation strategies and query handlers in the service collection and returns the
 * same collection, so the call can be chained.
 */
using Lanlavik.PV.ExternalServices.Motivation.Abstractions;
using Lanlavik.PV.ExternalServices.Motivation.GetMotivation;
using Lanlavik.PV.ExternalServices.Motivation.GetMotivations;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Motivation;

internal static class DependencyInjection
{
    /// <summary>
    /// Adds the motivation services.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection.</returns>
    public static IServiceCollection AddMotivationConsentBusiness(this IServiceCollection services)
    {
        return services
            .AddMotivationConsentStrategies()
            .AddMotivationHandlers();
    }
    private static IServiceCollection AddMotivationConsentStrategies(this IServiceCollection services)
    {
        // Transient, so each handler that is resolved gets its own strategy instance; the
        // strategies keep per-query state set by Initialize.
        return services
            .AddTransient<IGetMotivationsStrategy, GetMotivationsStrategy>()
            .AddTransient<IGetMotivationStrategy, GetMotivationStrategy>();
    }
    private static IServiceCollection AddMotivationHandlers(this IServiceCollection services)
    {
        // Scoped handlers capture their strategy at construction, so within one scope repeated
        // Handle calls reuse that strategy and each Initialize replaces the previous query.
        return services
            .AddScoped<IGetMotivationsQueryHandler, GetMotivationsQueryHandler>()
            .AddScoped<IGetMotivationQueryHandler, GetMotivationQueryHandler>();
    }
}
