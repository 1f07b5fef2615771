/*
 * Sets up the parcel activity module in a dependency injection container. The public
 * AddParcelActivityServices call loads this assembly's Mapster mappings into the global
 * configuration. It then chains registrations for request handlers and validators found by
 * scanning the assembly, a sender, scoped activity and field services, and referential adapters.
 * The private helpers each return the same collection, so they compose into one fluent chain.
 */
using Lanlavik.PV.ParcelActivity.Activities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Abstractions;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Create;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.DomainEventHandlers;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.Events;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Services;
using Lanlavik.PV.ParcelActivity.Activities.Services;
using Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;
using Lanlavik.PV.ParcelActivity.Fields;
using Lanlavik.PV.ParcelActivity.Fields.Interfaces;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.DomainEvents;
using FluentValidation;
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace Lanlavik.PV.ParcelActivity;

public static class DependencyInjection
{
    #region Activities management

    /// <summary>
    /// Every service here is scoped, giving one instance per scope. The chain ends with
    /// AddRecalculateTfiServices, so the TFI recalculation handler and runner are registered
    /// whenever activity services are.
    /// </summary>
    private static IServiceCollection AddActivityServices(this IServiceCollection services)
    {
        return services
            .AddScoped<IActivityService, ActivityService>()
            .AddScoped<IActivityValidator, ActivityValidator>()
            .AddScoped<IActivityDataCompleter, ActivityDataCompleter>()
            .AddScoped<IActivityPermissionChecker, ActivityPermissionChecker>()
            .AddScoped<IActivityRules, ActivityRules>()
            .AddScoped<IActivityOtherSupplyService, ActivityOtherSupplyService>()
            .AddScoped<IActivityFertilizerService, ActivityFertilizerService>()
            .AddScoped<IActivitySeedPlantService, ActivitySeedPlantService>()
            .AddScoped<IActivityPhytoService, ActivityPhytoService>()
            .AddScoped<IActivitySupplyService, ActivitySupplyService>()
            .AddScoped<IActivityPhytoService, ActivityPhytoService>()
            .AddScoped<IActivityMapperService, ActivityMapperService>()
            .AddScoped<IActivityHarvestedMovementService, ActivityHarvestedMovementService>()
            .AddScoped<IActivityThirdService, ActivityThirdService>()
            .AddScoped<IActivityEquipmentService, ActivityEquipmentService>()
            .AddRecalculateTfiServices()
            ;
    }

    #endregion

    #region Field management
    
    private static IServiceCollection AddFieldServices(this IServiceCollection services)
    {
        return services
            .AddScoped<IFieldService, FieldService>()
            .AddScoped<IFieldRules, FieldRules>()
            ;
    }

    #endregion

    public static IServiceCollection AddParcelActivityServices(this IServiceCollection services)
    {
        // GetExecutingAssembly gives the assembly holding this class, so each scan below covers
        // this module's types whichever host calls the method.
        var assembly = Assembly.GetExecutingAssembly();
        
        // This step writes into Mapster's process-wide static settings rather than the service
        // collection, so it takes effect when this method runs, not when the container is built.
        RegisterMappingsFromAssembly(assembly);
        
        return services
            .AddRequestHandlersFromAssembly(assembly)
            .AddValidatorsFromAssembly(assembly, includeInternalTypes: true)
            .TryAddSender()
            .AddActivityServices()
            .AddFieldServices()
            .AddParcelActivityReferentialAdapters();
    }

    private static void RegisterMappingsFromAssembly(Assembly assembly)
    {
        // Scan registers the mappings of every IRegister implementation found in the assembly into
        // the global settings used by default Adapt calls.
        TypeAdapterConfig.GlobalSettings.Scan(assembly);
    }
    
    private static IServiceCollection AddRecalculateTfiServices(this IServiceCollection services)
    {
        // The handler is registered against the closed generic interface for
        // RecalculateTfiTaskCreatedEvent, so resolving handlers for that event type finds it.
        return services
            .AddScoped<IDomainEventHandler<RecalculateTfiTaskCreatedEvent>, RecalculateTfiTaskCreatedEventHandler> ()
            .AddScoped<IRecalculateTfiTaskRunner, RecalculateTfiTaskRunner> ()
            ;
    }
}
