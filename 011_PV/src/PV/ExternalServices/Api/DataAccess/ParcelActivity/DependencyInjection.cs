/*
 * Registers the parcel activity adapters: it binds the URL settings from the "Urls:ParcelActivity"
 * section, checks them against their data annotations, then chains the activity and field adapter
 * registrations onto the same collection.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ParcelActivity.Activities;
using PV.ExternalServices.Api.DataAccess.ParcelActivity.Fields;

namespace PV.ExternalServices.Api.DataAccess.ParcelActivity;

internal static class DependencyInjection
{
    internal static IServiceCollection AddParcelActivityAdapters(this IServiceCollection services)
    {
        // ValidateOnStart makes an invalid URL section fail host startup instead of failing on the
        // first request that reads the options.
        services
            .AddOptions<AppSettingsParcelActivityUrl>()
            .BindConfiguration("Urls:ParcelActivity")
            .ValidateDataAnnotations()
            .ValidateOnStart();
        return services.AddActivityAdapters().AddFieldAdapters();
    }
}
