/*
 * Registers the field consent services: the strategies and their factories, the deleted-field-ids
 * strategies, the query handlers and the field specification services. Only
 * AddFieldConsentBusiness is public, so callers get the whole set in one call.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.FieldSpecifications;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField.Abstractions;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFields;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFields.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields;

internal static class DependencyInjection
{
    /// <summary>
    /// The GetField factory is a singleton that resolves strategies through a new scope. The
    /// strategies are transient, so each resolution gives a separate instance.
    /// </summary>
    private static IServiceCollection AddFieldConsentStrategies(this IServiceCollection services)
    {
        return services
            .AddSingleton<IGetFieldQueryStrategyFactory, GetFieldQueryStrategyFactory>()
            .AddTransient<IGetFieldQueryStrategy, GetFieldQueryStrategy>()
            .AddSingleton<IGetFieldsQueryStrategyFactory, GetFieldsQueryStrategyFactory>()
            .AddTransient<IGetFieldsQueryStrategy, GetFieldsQueryStrategy>()
            .AddGetDeletedFieldIdsConsentStrategies();
    }

    private static IServiceCollection AddFieldConsentHandlers(this IServiceCollection services)
    {
        // Handlers are scoped, with one instance per service scope.
        return services
            .AddScoped<IGetFieldQueryHandler, GetFieldQueryHandler>()
            .AddScoped<IGetFieldsQueryHandler, GetFieldsQueryHandler>();
    }

    public static IServiceCollection AddFieldConsentBusiness(this IServiceCollection services)
    {
        return services.AddFieldConsentStrategies()
            .AddFieldConsentHandlers()
            .AddFieldSpecificationConsentBusiness();
    }
}
