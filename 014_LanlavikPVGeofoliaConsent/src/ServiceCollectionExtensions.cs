/*
 * Registers the consent module's request handlers, validators, a sender and
 * IGeofoliaConsentService with dependency injection, all scoped.
 */
using FluentValidation;
using Lanlavik.PV.Shared;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace Lanlavik.PV.GeofoliaConsent;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddGeofoliaConsentServices(this IServiceCollection services)
    {
        // Scanning uses the assembly holding this class, so handlers and validators elsewhere are
        // not registered.
        var assembly = typeof(ServiceCollectionExtensions).Assembly;
        return services
            .AddRequestHandlersFromAssembly(assembly, ServiceLifetime.Scoped)
            .AddValidatorsFromAssembly(assembly, ServiceLifetime.Scoped, includeInternalTypes: true)
            .TryAddSender()
            .AddScoped<IGeofoliaConsentService, GeofoliaConsentService>();
    }
}
