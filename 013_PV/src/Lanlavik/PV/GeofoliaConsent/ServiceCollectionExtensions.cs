/*
 * Registers the consent API data-access layer: it binds and validates the two URL settings
 * sections, then maps each adapter interface to its HTTP implementation. Call this once while
 * building the service collection, before the adapters are resolved.
 */
using Lanlavik.PV.GeofoliaConsent.Api.DataAccess;
using Lanlavik.PV.GeofoliaConsent.Business.IAdapter;
using Lanlavik.PV.GeofoliaConsent.Consents;
using Lanlavik.PV.GeofoliaConsent.Contracts;
using Lanlavik.PV.GeofoliaConsent.Fields;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Infrastructure.Adapters;
using Microsoft.Extensions.DependencyInjection;
using PV.GeofoliaConsent.Api.DataAccess;

namespace Lanlavik.PV.GeofoliaConsent;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddGeofoliaConsentApiDataAccess(this IServiceCollection services)
    {
        // ValidateDataAnnotations together with ValidateOnStart makes a missing or empty
        // [Required] URL stop the host at startup instead of failing on the first request.
        services
            .AddOptions<AppSettingsResourceUrl>()
            .BindConfiguration(AppSettingsResourceUrl.SectionName)
            .ValidateDataAnnotations()
            .ValidateOnStart();
        services
            .AddOptions<AppSettingsACLUrl>()
            .BindConfiguration(AppSettingsACLUrl.SectionName)
            .ValidateDataAnnotations()
            .ValidateOnStart();

        // Scoped lifetime gives each scope its own adapter instance.
        services.AddScoped<IPartnerAdapter, PartnerAdapter>();
        services.AddScoped<IContractAdapter, ContractAdapter>();
        services.AddScoped<IConsentAdapter, ConsentAdapter>();
        services.AddScoped<IAuthorizedFarmAdapter, AuthorizedFarmAdapter>();
        services.AddScoped<IFieldAdapter, FieldAdapter>();
        // global:: is needed because inside Lanlavik.PV.GeofoliaConsent the name PV would resolve
        // to Lanlavik.PV rather than to the top-level PV namespace that holds this ACLAdapter.
        services.AddScoped<Business.IAdapter.IACLAdapter, global::PV.GeofoliaConsent.Api.DataAccess.ACLAdapter>();
        services.AddScoped<IHarvestYearAdapter, HarvestYearAdapter>();

        return services;
    }
}
