/*
 * Registers the phytos read path in the service container: the one public extension chains two
 * private helpers that add a transient strategy and a scoped query handler.
 */
using Lanlavik.PV.ExternalServices.Business.Phytos.Abstractions;
using Lanlavik.PV.ExternalServices.Business.Phytos.GetPhytos;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Business.Phytos;

internal static class DependencyInjection
{
    public static IServiceCollection AddPhytosConsentBusiness(this IServiceCollection services)
    {
        return services
            .AddPhytosConsentStrategies()
            .AddPhytosHandlers();
    }

    private static IServiceCollection AddPhytosConsentStrategies(this IServiceCollection services)
    {
        // Transient, so every resolution builds a new strategy; it keeps the query set by
        // Initialize, so one instance is not shared between handlers.
        return services
            .AddTransient<IGetPhytosStrategy, GetPhytosStrategy>();
    }

    private static IServiceCollection AddPhytosHandlers(this IServiceCollection services)
    {
        return services
            .AddScoped<IGetPhytosQueryHandler, GetPhytosQueryHandler>();
    }
}
