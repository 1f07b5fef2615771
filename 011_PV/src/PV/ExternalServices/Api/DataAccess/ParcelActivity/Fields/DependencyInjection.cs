/*
 * Registers the two field adapters as scoped services, so each scope gets one instance, and
 * returns the same collection so calls can be chained.
 */
using PV.ExternalServices.Api.DataAccess.ParcelActivity.Fields.GetInternalFields;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds.Abstractions;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared;
using Microsoft.Extensions.DependencyInjection;

namespace PV.ExternalServices.Api.DataAccess.ParcelActivity.Fields;

internal static class DependencyInjection
{
    public static IServiceCollection AddFieldAdapters(this IServiceCollection services)
    {
        services.AddScoped<IGetInternalFieldsQueryAdapter, GetInternalFieldsQueryAdapter>();
        // Both adapters take the ParcelActivity URL options that AddParcelActivityAdapters binds.
        services.AddScoped<IGetInternalDeletedFieldIdsAdapter, GetInternalDeletedFieldIdsAdapter>();
        return services;
    }
}
