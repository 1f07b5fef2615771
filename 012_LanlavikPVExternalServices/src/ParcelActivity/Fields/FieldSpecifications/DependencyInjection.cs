using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.FieldSpecifications;

internal static class DependencyInjection
{
    /// <summary>
    /// Ajoute la stratégie de consentement pour les spécifications de fiches champs.
    /// </summary>
    private static IServiceCollection AddFieldSpecificationConsentStrategies(this IServiceCollection services)
    {
        // Transient so every handler receives its own strategy; the handler mutates it through
        // Initialize.
        services.AddTransient<IGetFieldSpecificationsQueryStrategy, GetFieldSpecificationsQueryStrategy>();
        return services;
    }

    /// <summary>
    /// Ajoute les handlers de consentement pour les spécifications de fiches champs.
    /// </summary>
    private static IServiceCollection AddFieldSpecificationConsentHandlers(this IServiceCollection services)
    {
        // Scoped, so within one request scope the handler and its injected strategy are reused
        // together.
        services.AddScoped<IGetFieldSpecificationsQueryHandler, GetFieldSpecificationsQueryHandler>();
        return services;
    }

    /// <summary>
    /// Ajoute la logique métier de consentement pour les spécifications de fiches champs.
    /// </summary>
    public static IServiceCollection AddFieldSpecificationConsentBusiness(this IServiceCollection services)
    {
        // Strategies are registered before handlers; the handler depends on
        // IGetFieldSpecificationsQueryStrategy.
        return services
            .AddFieldSpecificationConsentStrategies()
            .AddFieldSpecificationConsentHandlers();
    }
}
