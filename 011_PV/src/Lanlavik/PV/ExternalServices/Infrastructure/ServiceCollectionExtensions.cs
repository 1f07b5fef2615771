/*
 * Registers the external-services data access layer for dependency injection. This covers Mapster
 * mappings, the URL option sections, the Npgsql-backed database context, the internal HTTP client,
 * and the adapters behind their interfaces, most of them scoped. Callers invoke
 * AddExternalServicesApiDataAccess at startup with the application configuration, and it returns
 * the same collection for chaining. Several adapters shown take the scoped internal HTTP client
 * and the bound IOptions sections registered here, so those registrations must come from the same
 * call.
 */
using System.Reflection;
using Lanlavik.PV.ExternalServices.Business.Phytos.Abstractions;
using Lanlavik.PV.ExternalServices.Business.Varieties.Abstractions;
using Lanlavik.PV.ExternalServices.Consent;
using Lanlavik.PV.ExternalServices.Crops.Abstractions;
using Lanlavik.PV.ExternalServices.Domain.Fertilizers.Abstractions;
using Lanlavik.PV.ExternalServices.Domain.Operations.Abstractions;
using Lanlavik.PV.ExternalServices.Domain.Phytos;
using Lanlavik.PV.ExternalServices.Domain.SeedPlants.Abstractions;
using Lanlavik.PV.ExternalServices.Equipments;
using Lanlavik.PV.ExternalServices.ExternalThirds;
using Lanlavik.PV.ExternalServices.Farms.Abstractions;
using Lanlavik.PV.ExternalServices.Fertilizing.Abstractions;
using Lanlavik.PV.ExternalServices.FarmLabors.Abstractions;
using Lanlavik.PV.ExternalServices.Harvests.Abstractions;
using Lanlavik.PV.ExternalServices.Cities.Abstractions;
using Lanlavik.PV.ExternalServices.Units.Abstractions;
using Lanlavik.PV.ExternalServices.Infrastructure.Phytos;
using Lanlavik.PV.ExternalServices.IncorporationDelays.Abstractions;
using Lanlavik.PV.ExternalServices.IncorporationModes.Abstractions;
using Lanlavik.PV.ExternalServices.Motivation.Abstractions;
using Lanlavik.PV.ExternalServices.OtherSupplies.Abstractions;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.FieldSpecifications;
using Lanlavik.PV.ExternalServices.Specification.Abstractions;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Infrastructure.Adapters;
using Mapster;
using MapsterMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using PV.ExternalServices.Api.DataAccess;
using PV.ExternalServices.Api.DataAccess.Database;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;
using PV.ExternalServices.Api.DataAccess.ParcelActivity;
using PV.ExternalServices.Api.DataAccess.ParcelActivity.Fields.GetInternalFieldSpecifications;

namespace Lanlavik.PV.ExternalServices.Infrastructure;

 public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers all services of this Api.DataAccess project (the executing assembly).
    /// </summary>
    public static IServiceCollection AddExternalServicesApiDataAccess(this IServiceCollection services, IConfiguration configuration)
    {
        // Register Mapster mappings from the Infrastructure layer
        var assembly = Assembly.GetExecutingAssembly();
        // Scan finds the Mapster IRegister implementations in this assembly and applies them to
        // the shared static GlobalSettings, so the mappings exist before any IMapper is resolved.
        TypeAdapterConfig.GlobalSettings.Scan(assembly);
        // The adapters map through IMapper over that global config.
        services.TryAddSingleton(TypeAdapterConfig.GlobalSettings);
        // TryAdd keeps any config or IMapper the host registered earlier, so a prior registration
        // wins over these.
        services.TryAddScoped<IMapper, ServiceMapper>();

        // Configure resource from appsettings per service
        services.Configure<AppSettingsResourceUrl>(configuration.GetSection(AppSettingsResourceUrl.SectionName));
        // The fertilizing URL section is bound here next to the resource URLs, so a service taking
        // either options type receives values from configuration.
        services.Configure<AppSettingsFertilizingUrl>(configuration.GetSection(AppSettingsFertilizingUrl.SectionName));

        // ===== Operations =====
        services.AddScoped<IInternalOperationAdapter, OperationAdapter>();

        // ===== Harvest Years ====
        services.AddScoped<IHarvestYearAdapter, HarvestYearAdapter>();

        // ===== Consent =====

        services.AddScoped<IConsentAdapter, ConsentAdapter>();
        // The partner of the authenticated user (021 adapter), the consent strategies and the data
        // management lookups (the external services' database, Npgsql) the consent tool rests on.
        services.TryAddScoped<IACLAdapter, ACLAdapter>();
        // The connection string is read from the ConnectionStrings section under the name
        // ExternalServicesDbContext.ConnectionStringName, and AddDbContext registers the context
        // as scoped by default.
        services.AddDbContext<ExternalServicesDbContext>(options =>
            options.UseNpgsql(configuration.GetConnectionString(ExternalServicesDbContext.ConnectionStringName)));
        // Registered as scoped, the same lifetime as the database context, so a service here can
        // depend on that context without a lifetime mismatch.
        services.AddScoped<IConsentStrategyRepository, ConsentStrategyRepository>();
        services.AddScoped<IConsentDataAccess, ConsentDataAccess>();
        // The consent URL section is bound inside the consent block, and its position among the
        // Configure calls does not matter because options are resolved lazily on first access.
        services.Configure<AppSettingsConsentUrl>(configuration.GetSection(AppSettingsConsentUrl.SectionName));

        // ===== Units =====

        services.AddScoped<IInternalUnitsAdapter, UnitsAdapter>();

        // ===== Farms =====

        services.AddScoped<IInternalFarmsAdapter, FarmsAdapter>();

        // ==== Crops ====

        services.AddScoped<IInternalCropsAdapter, CropsAdapter>();

        // ====== Cities =====

        services.AddScoped<IInternalCitiesAdapter, CitiesAdapter>();

        // ====== Phytos / Old Fertilizing / Operations =====

        services.AddScoped<IPhytoAdapter, PhytosAdapter>();
        // PhytosAdapter is registered under two interfaces as separate scoped registrations, so
        // resolving each interface in one scope gives a distinct instance rather than a single
        // shared object.
        services.AddScoped<IInternalPhytosAdapter, PhytosAdapter>();
        services.AddScoped<IInternalFertilizersAdapter, FertilizersAdapter>();

        // ====== SpecificationsJson =====
        services.AddScoped<IInternalSpecificationAdapter, SpecificationAdapter>();

        // =====  Motivation =====
        services.AddScoped<IInternalMotivationAdapter, MotivationAdapter>();

        // ====== FarmLabors =======
        services.AddScoped<IInternalFarmLaborsAdapter, FarmLaborsAdapter>();

        // ======= Equipments =======
        services.AddScoped<IInternalEquipmentsAdapter, EquipmentsAdapter>();

        // ======== External Thirds ========
        services.AddScoped<IInternalExternalThirdsAdapter, ExternalThirdsAdapter>();

        // ====== OtherSupplies ======
        services.AddScoped<IInternalOtherSuppliesAdapter, OtherSuppliesAdapter>();

        // ====== HarvestedProducts ======
        services.AddScoped<IInternalHarvestProductsAdapter, HarvestProductsAdapter>();

        // ===== FertiPlotsDecisionToolData =====
        services.AddScoped<IInternalFertiPlotsDecisionToolDataAdapter, FertiPlotsDecisionToolDataAdapter>();

      //Incorporation Modes
        services.AddScoped<IInternalIncorporationModesAdapter, IncorporationModesAdapter>();

        // Incorporation Delays
        services.AddScoped<IInternalIncorporationDelaysAdapter, IncorporationDelaysAdapter>();

      // Internal HTTP client for internal calls
      services.AddScoped<IExternalServicesHttpClientForInternalCalls, ExternalServicesHttpClientForInternalCalls>();

        // The parcel activity adapters come from a separate extension method that adds its own
        // registrations to this same collection.
        services.AddParcelActivityAdapters();


        // ====== FieldSpecifications ======
        services.AddScoped<IGetInternalFieldSpecificationsQueryAdapter, GetInternalFieldSpecificationsQueryAdapter>();

        // Varieties and seed plants adapters are registered last, and since these interfaces are
        // registered only once in this method, their order among the AddScoped calls does not
        // affect resolution.
        services.AddScoped<IInternalVarietiesAdapter, VarietiesAdapter>();
        services.AddScoped<IInternalSeedPlantsAdapter, SeedPlantsAdapter>();

        // Returning the collection lets the caller chain further registrations.
        return services;
    }
}
