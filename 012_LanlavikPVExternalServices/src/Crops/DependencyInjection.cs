/*
 * Registers the crops read services through the one public AddCropsConsentBusiness extension. It
 * adds transient strategies for single-crop and crop-list reads, and scoped query handlers for
 * both.
 */
using Lanlavik.PV.ExternalServices.Crops.Abstractions;
using Lanlavik.PV.ExternalServices.Crops.GetCrop;
using Lanlavik.PV.ExternalServices.Crops.GetCrops;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Crops;

internal static class DependencyInjection
{
    public static IServiceCollection AddCropsConsentBusiness(this IServiceCollection services)
    {
        return services
            .AddCropsConsentStrategies()
            .AddCropsHandlers();
    }

    private static IServiceCollection AddCropsConsentStrategies(this IServiceCollection services)
    {
        // Transient, so each resolution gets its own strategy instance.
        return services
            .AddTransient<IGetCropStrategy, GetCropStrategy>()
            .AddTransient<IGetCropsStrategy, GetCropsStrategy>();
    }

    private static IServiceCollection AddCropsHandlers(this IServiceCollection services)
    {
        // Scoped, so one handler of each kind serves a whole scope.
        return services
            .AddScoped<IGetCropsQueryHandler, GetCropsQueryHandler>()
            .AddScoped<IGetCropQueryHandler, GetCropQueryHandler>();
    }
}
