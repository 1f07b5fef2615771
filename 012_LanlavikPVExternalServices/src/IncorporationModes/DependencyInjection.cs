/*
 * Registers both incorporation-mode strategy interfaces with their implementations as transient
 * services, so every resolution builds a new instance and one handler's Initialize call never
 * reaches another handler's strategy.
 */
using Microsoft.Extensions.DependencyInjection;
using Lanlavik.PV.ExternalServices.IncorporationModes.Abstractions;
using Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationModes;

namespace Lanlavik.PV.ExternalServices.IncorporationModes;

internal static class DependencyInjection
{
    internal static IServiceCollection AddIncorporationModesConsentBusiness(this IServiceCollection services)
    {
        services.AddTransient<IGetIncorporationModesStrategy, GetIncorporationModesStrategy>();
        services.AddTransient<IGetIncorporationModeStrategy, GetIncorporationModeStrategy>();
        return services;
    }
}
