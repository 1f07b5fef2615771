/*
 * Registers the harvest-year consent pieces as scoped services: the strategy and the service whose
 * constructor takes it, so both share one strategy instance within each scope.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices
{
    internal static class DependencyInjection
    {
        public static IServiceCollection AddHarvestYearConsentBusiness(this IServiceCollection services)
        {
            return services.AddHarvestYearConsentStrategies()
                           .AddScoped<IHarvestYearService, HarvestYearService>();
        }

        private static IServiceCollection AddHarvestYearConsentStrategies(this IServiceCollection services)
        {
            services.AddScoped<IGetHarvestYearsStrategy, GetHarvestYearsStrategy>();

            return services;
        }
    }
}
