/*
 * Registers the parcel activity module with the host by scanning the executing assembly. Mapster
 * mapping configurations go into global settings, while FluentValidation validators and endpoints
 * are added to the service collection.
 */
using System.Reflection;
using FluentValidation;
using Lanlavik.PV.Shared.Extensions;
using Mapster;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ParcelActivity;

public static class DependencyInjection
{
    public static IServiceCollection AddParcelActivityApi(this IServiceCollection services)
    {
        var assembly = Assembly.GetExecutingAssembly();

        RegisterMappingsFromAssembly(assembly);

        services
            .AddValidatorsFromAssembly(assembly) // From FluentValidation https://docs.fluentvalidation.net/en/latest/di.html
            .AddEndpointsFromAssembly(assembly);

        return services;
    }

    private static void RegisterMappingsFromAssembly(Assembly assembly)
    {
        // Mapster's global settings are static, so these mappings are shared process-wide rather
        // than scoped to this service collection.
        TypeAdapterConfig.GlobalSettings.Scan(assembly);
    }
}
