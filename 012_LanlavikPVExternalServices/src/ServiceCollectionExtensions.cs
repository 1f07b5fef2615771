/*
 * Wires this assembly's business layer into dependency injection. The public entry point registers
 * Mapster mapping, request handlers, validators and a sender, then the consent stack. That stack
 * holds the generic consent tool, the consent strategy service and each feature's consent
 * registrations, among them the harvest-year ones. The Mapster config and mapper use TryAdd calls,
 * so registrations already present are kept. The consent services are added with AddScoped without
 * any such check.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Business.Phytos;
using Lanlavik.PV.ExternalServices.Business.Varieties;
using Lanlavik.PV.ExternalServices.Cities;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Crops;
using Lanlavik.PV.ExternalServices.Domain.Fertilizers;
using Lanlavik.PV.ExternalServices.Domain.Operations;
using Lanlavik.PV.ExternalServices.Domain.SeedPlants;
using Lanlavik.PV.ExternalServices.Equipments;
using Lanlavik.PV.ExternalServices.ExternalThirds;
using Lanlavik.PV.ExternalServices.FarmLabors;
using Lanlavik.PV.ExternalServices.Farms;
using Lanlavik.PV.ExternalServices.Fertilizing.FertiPlotsDecisionToolData;
using Lanlavik.PV.ExternalServices.Harvests;
using Lanlavik.PV.ExternalServices.IncorporationDelays;
using Lanlavik.PV.ExternalServices.IncorporationModes;
using Lanlavik.PV.ExternalServices.Motivation;
using Lanlavik.PV.ExternalServices.OtherSupplies;
using Lanlavik.PV.ExternalServices.ParcelActivity;
using Lanlavik.PV.ExternalServices.Specification;
using Lanlavik.PV.ExternalServices.Units;
using Lanlavik.PV.Shared;
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lanlavik.PV.ExternalServices
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds external services business dependencies.
        /// </summary>
        /// <param name="services">Service collection.</param>
        /// <returns>Updated service collection.</returns>
        public static IServiceCollection AddExternalServicesBusiness(this IServiceCollection services)
        {
            // Every assembly scan below uses the assembly holding this class, so handlers,
            // validators and mapping configurations defined in other assemblies are not picked up.
            var assembly = typeof(ServiceCollectionExtensions).Assembly;

            // Scans all assembly for mapping configurations.
            TypeAdapterConfig.GlobalSettings.Scan(assembly);
            // The strategies map through IMapper over that global config.
            services.TryAddSingleton(TypeAdapterConfig.GlobalSettings);
            // TryAdd keeps any IMapper already registered, and ServiceMapper maps using the
            // TypeAdapterConfig singleton registered just above.
            services.TryAddScoped<MapsterMapper.IMapper, MapsterMapper.ServiceMapper>();

            // With includeInternalTypes, internal validator classes are registered as well as
            // public ones.
            return services.AddRequestHandlersFromAssembly(assembly)
                           .AddValidatorsFromAssembly(assembly, includeInternalTypes: true)
                           .TryAddSender()
                           .AddConsent();
        }

        private static IServiceCollection AddConsent(this IServiceCollection services)
        {
            // The open generic mapping makes each closed IConsentTool<T> resolve to ConsentTool<T>
            // with the same T; for example, the IConsentTool<List<HarvestYear>> taken by
            // HarvestYearService resolves to ConsentTool<List<HarvestYear>>. These are plain
            // AddScoped calls, so running them twice adds duplicate registrations, and the
            // container returns the last one when a single service is requested.
            return services.AddScoped(typeof(IConsentTool<>), typeof(ConsentTool.ConsentTool<>))
                           .AddScoped<Consent.IConsentStrategyService, Consent.ConsentStrategyService>()
                           .AddCitiesConsentBusiness()
                           .AddParcelActivityConsentBusiness()
                           .AddCropsConsentBusiness()
                           .AddUnitsConsentBusiness()
                           .AddFarmsConsentBusiness()
                           .AddHarvestYearConsentBusiness()
                           .AddOperationConsentBusiness()
                           .AddMotivationConsentBusiness()
                           .AddSpecificationsConsentBusiness()
                           .AddFertilizersConsentBusiness()
                           .AddPhytosConsentBusiness()
                           .AddFertiPlotsDecisionToolDataConsentBusiness()
                           .AddHarvestProductsConsentBusiness()
                           .AddOtherSuppliesConsentBusiness()
                           .AddExternalThirdsConsentBusiness()
                           .AddFarmLaborsConsentBusiness()
                           .AddEquipmentsConsentBusiness()
                           .AddIncorporationModesConsentBusiness()
                           .AddIncorporationDelaysConsentBusiness()
                           .AddSeedPlantsConsentBusiness()
                           .AddVarietiesConsentBusiness();
        }
    }
}
