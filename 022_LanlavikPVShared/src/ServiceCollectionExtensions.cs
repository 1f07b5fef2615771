/*
 * Registers this library's services with dependency injection. AddSharedServices adds the hybrid
 * cache, three scoped services and every FluentValidation validator found in this assembly.
 * AddRequestHandlersFromAssembly scans a caller-chosen assembly for concrete IRequestHandler<,>
 * implementations, and TryAddSender adds the ISender only when none is registered yet.
 */
using System.Linq;
using Lanlavik.PV.Shared.Consent;
using Lanlavik.PV.Shared.Domains;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.Senders;
using Lanlavik.PV.Shared.Web.ClaimsTransformations;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lanlavik.PV.Shared
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddSharedServices(this IServiceCollection services)
        {
            _ = services.AddHybridCache();
            _ = services.AddScoped<IDomainProvider, DomainProvider>();
            _ = services.AddScoped<ILicenceService, LicenceService>();
            _ = services.AddScoped<IPartnerUserConsentHelperFunctions, PartnerUserConsentHelperFunctions>();

            var executingAssembly = typeof(ServiceCollectionExtensions).Assembly;
            // The scan covers the assembly that contains this class, not the caller's assembly.
            _ = services.AddValidatorsFromAssembly(executingAssembly);
            return services;
        }

        public static IServiceCollection AddRequestHandlersFromAssembly(
            this IServiceCollection services,
            System.Reflection.Assembly assembly,
            ServiceLifetime lifetime = ServiceLifetime.Scoped)
        {
            var requestHandlerType = typeof(IRequestHandler<,>);

            // Abstract types and interfaces are skipped. A class that implements several closed
            // IRequestHandler interfaces gets one descriptor per interface, all with the chosen
            // lifetime.
            var descriptors = assembly.DefinedTypes
                .Where(type => type is { IsAbstract: false, IsInterface: false })
                .SelectMany(type => type.GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == requestHandlerType &&
                                type.IsAssignableTo(i))
                    .Select(i => new
                    {
                        ServiceType = i,
                        ImplementationType = type
                    }))
                .Select(type => ServiceDescriptor.Describe(type.ServiceType, type.ImplementationType, lifetime))
                .ToArray();

            // A service/implementation pair that is already registered is skipped, so repeated
            // calls add no duplicates. Different implementations of the same interface are still
            // all kept.
            services.TryAddEnumerable(descriptors);
            return services;
        }

        public static IServiceCollection TryAddSender(this IServiceCollection services)
        {
            // An ISender registered earlier wins, and this call then does nothing.
            services.TryAddTransient<ISender, Sender>();
            return services;
        }
    }
}
