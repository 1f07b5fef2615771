/*
 * Registers the two incorporation-delay read strategies as transient services, so each resolution
 * gets a new instance, and returns the same collection so the call can be chained.
 */
using Lanlavik.PV.ExternalServices.IncorporationDelays.Abstractions;
using Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelays;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.IncorporationDelays
{
    internal static class DependencyInjection
    {
        internal static IServiceCollection AddIncorporationDelaysConsentBusiness(this IServiceCollection services)
        {
            services.AddTransient<IGetIncorporationDelaysStrategy, GetIncorporationDelaysStrategy>();
            services.AddTransient<IGetIncorporationDelayStrategy, GetIncorporationDelayStrategy>();
            return services;
        }
    }
}
