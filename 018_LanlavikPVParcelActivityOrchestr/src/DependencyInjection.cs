/*
 * Registers the parcel-activity orchestrators in the service container and binds the
 * parcel-activity URL options from configuration. Registrations are scoped, so each request gets
 * its own instances. Only AddOrchestrators is public, so callers always get the options binding
 * and both orchestrator groups together.
 */
using Lanlavik.PV.ParcelActivity.Orchestrator.Activities;
using Lanlavik.PV.ParcelActivity.Orchestrator.Fields;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ParcelActivity.Orchestrator;

public static class DependencyInjection
{
    private static IServiceCollection AddActivityOrchestrator(this IServiceCollection services)
    {
        services.AddScoped<IActivityOrchestrator, ActivityOrchestrator>();
        return services;
    }

    private static IServiceCollection AddFieldOrchestrator(this IServiceCollection services)
    {
        services.AddScoped<IFieldOrchestrator, FieldOrchestrator>();
        services.AddScoped<IFieldOrchestratorRule, FieldOrchestratorRule>();
        return services;
    }

    public static IServiceCollection AddOrchestrators(this IServiceCollection services)
    {
        // Binds the Urls:ParcelActivity section and checks its data annotations when the host
        // starts, so bad configuration fails startup instead of the first request.
        _ = services
            .AddOptions<AppSettingsParcelActivityUrl>()
            .BindConfiguration("Urls:ParcelActivity")
            .ValidateDataAnnotations()
            .ValidateOnStart();

        _ = AddActivityOrchestrator(services);
        _ = AddFieldOrchestrator(services);
        return services;
    }
}
