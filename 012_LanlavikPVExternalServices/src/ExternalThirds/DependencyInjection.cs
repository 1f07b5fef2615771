/*
 * Registers the two external-third query flows, list and single item, in the service container.
 * Each flow gets a singleton factory and a transient strategy, and
 * AddExternalThirdsConsentBusiness is the one entry point that chains both private registrations.
 */
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThird;
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThird.Abstractions;
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds;
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ExternalThirds;

internal static class DependencyInjection
{
    /// <summary>
    /// The factory is a singleton, but it resolves the transient strategy from a new scope on each
    /// call, so every query gets its own stateful strategy instance.
    /// </summary>
    private static IServiceCollection AddGetExternalThirdsStrategies(this IServiceCollection services)
        => services
            .AddSingleton<IGetExternalThirdsQueryStrategyFactory, GetExternalThirdsQueryStrategyFactory>()
            .AddTransient<IGetExternalThirdsQueryStrategy, GetExternalThirdsQueryStrategy>();

    private static IServiceCollection AddGetExternalThirdStrategies(this IServiceCollection services)
        => services
            .AddSingleton<IGetExternalThirdQueryStrategyFactory, GetExternalThirdQueryStrategyFactory>()
            .AddTransient<IGetExternalThirdQueryStrategy, GetExternalThirdQueryStrategy>();

    internal static IServiceCollection AddExternalThirdsConsentBusiness(this IServiceCollection services)
        => services
            .AddGetExternalThirdsStrategies()
            .AddGetExternalThirdStrategies();
}
