/*
 * Registers the consent services with a scoped lifetime, one instance per DI scope, through a
 * single IServiceCollection extension method.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lanlavik.PV.Consent
{
    public static class DependencyInjection
    {
        public static IServiceCollection AddConsentServices(this IServiceCollection services)
        {
            // TryAddScoped skips any service type that is already registered, so registrations
            // made earlier take precedence.
            services.TryAddScoped<IPartnerService, PartnerService>();
            services.TryAddScoped<IContractService, ContractService>();
            services.TryAddScoped<IConsentService, ConsentService>();
            services.TryAddScoped<IPartnerContractService, PartnerContractService>();
            services.TryAddScoped<IPartnerDomainOwnershipService, PartnerDomainOwnershipService>();
            services.TryAddScoped<IDomainService, DomainService>();

            return services;
        }
    }
}
