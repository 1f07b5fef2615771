/*
 * Registers the parcel-activity consent services. It chains the activity registrations and then
 * the field registrations onto the same collection and returns it for further chaining.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ParcelActivity;

internal static class DependencyInjection
{
    internal static IServiceCollection AddParcelActivityConsentBusiness(this IServiceCollection services)
    {
        return services
            .AddActivityConsentBusiness()
            .AddFieldConsentBusiness();
    }
}
