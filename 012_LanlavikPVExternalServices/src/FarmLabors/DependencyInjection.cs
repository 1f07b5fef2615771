/*
 * Registers the farm labor list and single-item strategies against their interfaces in the service
 * container.
 */
using Lanlavik.PV.ExternalServices.FarmLabors.Abstractions;
using Lanlavik.PV.ExternalServices.FarmLabors.GetFarmLabor;
using Lanlavik.PV.ExternalServices.FarmLabors.GetFarmLabors;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.FarmLabors;

internal static class DependencyInjection
{
    /// <summary>
    /// Each resolve gets a new instance, and the same collection is returned so calls can chain.
    /// </summary>
    internal static IServiceCollection AddFarmLaborsConsentBusiness(this IServiceCollection services)
        => services
            .AddTransient<IGetFarmLaborsStrategy, GetFarmLaborsStrategy>()
            .AddTransient<IGetFarmLaborStrategy, GetFarmLaborStrategy>();
}
