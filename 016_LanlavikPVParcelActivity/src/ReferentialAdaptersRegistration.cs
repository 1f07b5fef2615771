/*
 * Wires the referential adapters into dependency injection. It registers a named HTTP client keyed
 * by ReferentialApiClient.HttpClientName and the hybrid cache service, then adds scoped
 * registrations for the client and for each adapter interface.
 */
using Lanlavik.PV.ParcelActivity.Adapters;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ParcelActivity;

/// <summary>
/// Registers the referential adapters (all over <see cref="ReferentialApiClient"/>) and the HTTP client they use.
/// </summary>
public static class ReferentialAdaptersRegistration
{
    public static IServiceCollection AddParcelActivityReferentialAdapters(this IServiceCollection services)
    {
        services.AddHttpClient(ReferentialApiClient.HttpClientName);
        services.AddHybridCache();

        // The scoped lifetime gives one ReferentialApiClient per scope, such as one web request,
        // shared by every adapter resolved in that scope. Returning the collection lets callers
        // chain further registrations.
        return services
            .AddScoped<ReferentialApiClient>()
            .AddScoped<IOperationAdapter, OperationAdapter>()
            .AddScoped<IMotivationAdapter, MotivationAdapter>()
            .AddScoped<IUnitAdapter, UnitAdapter>()
            .AddScoped<ITranslationAdapter, TranslationAdapter>()
            .AddScoped<IPhytoAdapter, PhytoAdapter>()
            .AddScoped<ISeedPlantAdapter, SeedPlantAdapter>()
            .AddScoped<IFertilizerAdapter, FertilizerAdapter>()
            .AddScoped<IOtherSupplyAdapter, OtherSupplyAdapter>()
            .AddScoped<IBatchNumberAdapter, BatchNumberAdapter>()
            .AddScoped<ISupplyAdapter, SupplyAdapter>()
            .AddScoped<ITargetAdapter, TargetAdapter>()
            .AddScoped<ITreatmentKindAdapter, TreatmentKindAdapter>()
            .AddScoped<IThirdAdapter, ThirdAdapter>();
    }
}
