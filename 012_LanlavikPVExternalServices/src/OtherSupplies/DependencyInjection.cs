/*
 * Registers the other-supplies query pipeline in the service collection.
 * AddOtherSuppliesConsentBusiness chains the strategy registrations and then the handler
 * registrations, and returns the same collection so that more calls can be chained onto it.
 */
using Lanlavik.PV.ExternalServices.OtherSupplies.Abstractions;
using Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupplies;
using Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupply;

using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.OtherSupplies
{
    internal static class DependencyInjection
    {
        public static IServiceCollection AddOtherSuppliesConsentBusiness(this IServiceCollection services)
        {
            return services
                .AddOtherSuppliesConsentStrategies()
                .AddOtherSuppliesHandlers();
        }

        private static IServiceCollection AddOtherSuppliesConsentStrategies(this IServiceCollection services)
        {
            // Strategies are transient, so each resolution gets a fresh instance;
            // GetOtherSupplyStrategy keeps the query stored by Initialize in a field, which a
            // shared instance would mix between requests.
            return services.AddTransient<IGetOtherSuppliesStrategy, GetOtherSuppliesStrategy>()
                .AddTransient<IGetOtherSupplyStrategy, GetOtherSupplyStrategy>();
        }

        private static IServiceCollection AddOtherSuppliesHandlers(this IServiceCollection services)
        {
            // Handlers live once per scope and receive their own transient strategy when they are
            // created.
            return services.AddScoped<IGetOtherSuppliesQueryHandler, GetOtherSuppliesQueryHandler>()
                .AddScoped<IGetOtherSupplyQueryHandler, GetOtherSupplyQueryHandler>();
        }
    }
}
