/*
 * Registers the variety list and variety-by-id strategies so that callers resolve them through
 * their interfaces; the method returns the same collection so registrations can be chained.
 */
using Lanlavik.PV.ExternalServices.Business.Varieties.GetVarieties;
using Lanlavik.PV.ExternalServices.Business.Varieties.GetVarietyById;

using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Business.Varieties;

internal static class DependencyInjection
{
    public static IServiceCollection AddVarietiesConsentBusiness(this IServiceCollection services)
    {
        // Transient lifetime gives every resolution its own strategy instance.
        services.AddTransient<IGetVarietiesStrategy, GetVarietiesStrategy>();
        services.AddTransient<IGetVarietyByIdStrategy, GetVarietyByIdStrategy>();
        return services;
    }
}
