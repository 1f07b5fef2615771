/*
 * Registers the parcel activity data access layer in a service collection. The one public
 * extension method first scans this assembly for Mapster mapping configurations. It then chains
 * the database context, the repositories, the unit of work, the TFI recalculation task services,
 * and the activity and field data access and adapter services. The context and repository
 * registrations sit in a private helper, so they are reached only through
 * AddParcelActivityDataAccess. Most services are added as scoped, so each scope gets its own
 * instances.
 */
using Lanlavik.PV.ParcelActivity.Abstractions;
using Lanlavik.PV.ParcelActivity.Activities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Fields;
using Lanlavik.PV.ParcelActivity.Fields.Interfaces;
using Lanlavik.PV.ParcelActivity.RecalculateTfiTasks;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Connections;
using Lanlavik.PV.Shared.Repositories;

using Mapster;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using System.Reflection;

namespace Lanlavik.PV.ParcelActivity;

/// <summary>
/// Dependency Injection Configuration
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Adds the parcel activity data access
    /// </summary>
    /// <param name="services">The services</param>
    /// <returns>
    /// The service collection
    /// </returns>
    public static IServiceCollection AddParcelActivityDataAccess(this IServiceCollection services)
    {
        // Mapster's GlobalSettings is shared across the whole process, so this scan changes
        // mapping for every caller of the global configuration. It also runs again each time this
        // method is called.
        RegisterMappingsFromAssembly(Assembly.GetExecutingAssembly());

        return services
            .AddParcelActivityDbContextAndRepositories()
            .AddRecalculateTfiTasksServices()
            .AddScoped<IActivityDataAccess, ActivityDataAccess>()
            .AddScoped<IFieldDataAccess, FieldDataAccess>()
            .AddScoped<IActivityServiceAdapter, ActivityServiceAdapter>()
            .AddScoped<IFieldServiceAdapter, FieldServiceAdapter>()
            .AddScoped<Activities.RecalculateTfis.Abstractions.IRecalculateTfiService, Activities.RecalculateTfis.RecalculateTfiService>();
    }

    private static IServiceCollection AddParcelActivityDbContextAndRepositories(this IServiceCollection services)
    {
        services
            .AddDomainAwareDbContext<ParcelActivityDbContext>(ConnectionType.AgriCompany);

        // TryAddSingleton keeps any provider that was registered earlier, so a module that
        // registers the same interface does not end up with a second registration.
        services.TryAddSingleton<IPvContextServiceProvider, PvContextServiceProvider>();

        services.AddScoped<IActivityRepository, ActivityRepository>();
        services.AddScoped<IFieldRepository, FieldRepository>();
        services.AddScoped<IActionSupportEquipmentRepository, ActionSupportEquipmentRepository>();
        services.AddScoped<IActionSupportThirdRepository, ActionSupportThirdRepository>();

        services.AddScoped<IParcelActivityUnitOfWork, ParcelActivityUnitOfWork>();

        return services;
    }

    /// <summary>
    /// Scan finds the mapping registrations declared in the given assembly and adds them to the
    /// global Mapster configuration.
    /// </summary>
    private static void RegisterMappingsFromAssembly(Assembly assembly) => TypeAdapterConfig.GlobalSettings.Scan(assembly);
}
