/*
 * Registers the fertiliser plot decision-tool data query pipeline in the container. The strategy
 * is transient and the query handler scoped, so each resolution of the strategy yields a fresh
 * instance that carries its own state.
 */
using Lanlavik.PV.ExternalServices.Fertilizing.Abstractions;
using Lanlavik.PV.ExternalServices.Fertilizing.GetFertiPlotsDecisionToolData;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Fertilizing.FertiPlotsDecisionToolData;

public static class DependencyInjection
{
    public static IServiceCollection AddFertiPlotsDecisionToolDataConsentBusiness(this IServiceCollection services)
    {
        return services
            .AddTransient<IGetFertiPlotsDecisionToolDataStrategy, GetFertiPlotsDecisionToolDataStrategy>()
            .AddScoped<IGetFertiPlotsDecisionToolDataQueryHandler, GetFertiPlotsDecisionToolDataQueryHandler>();
    }
}
