using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds;

/// <summary>
/// Provides extension methods for configuring dependency injection for GetDeletedFieldIds consent.
/// </summary>
internal static class DependencyInjection
{
    /// <summary>
    /// Adds the consent strategies for GetDeletedFieldIds to the service collection.
    /// </summary>
    /// <param name="services">The service collection to add the services to.</param>
    /// <returns>The updated service collection.</returns>
    internal static IServiceCollection AddGetDeletedFieldIdsConsentStrategies(this IServiceCollection services)
    {
        // The factory is a singleton, and it resolves strategies through a new scope on each call.
        services.AddSingleton<IGetDeletedFieldIdsQueryStrategyFactory, GetDeletedFieldIdsQueryStrategyFactory>();
        // The strategy is transient, so every resolution yields a fresh instance that holds only
        // its own query state.
        services.AddTransient<IGetDeletedFieldIdsQueryStrategy, GetDeletedFieldIdsQueryStrategy>();
        return services;
    }
}
