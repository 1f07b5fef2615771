/*
 * Registers the services that answer the equipment list read and the single equipment read. The
 * internal entry point chains two private registrations. Each one adds a singleton factory and a
 * transient strategy, so the long-lived factory can hand out a new strategy for every query.
 */
using Lanlavik.PV.ExternalServices.Equipments.GetEquipment;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipment.Abstractions;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipments;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipments.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Equipments;

internal static class DependencyInjection
{
    /// <summary>
    /// Registers read query strategies for equipments.
    /// </summary>
    private static IServiceCollection AddGetEquipmentsStrategies(this IServiceCollection services)
    {
        // The strategy is transient because a strategy keeps per-query state once Initialize runs
        // (the single-item strategy stores its query). A shared instance would let concurrent
        // queries overwrite each other's state.
        return services.AddSingleton<IGetEquipmentsQueryStrategyFactory, GetEquipmentsQueryStrategyFactory>()
            .AddTransient<IGetEquipmentsQueryStrategy, GetEquipmentsQueryStrategy>();
    }

    /// <summary>
    /// Registers read query strategies for equipment.
    /// </summary>
    private static IServiceCollection AddGetEquipmentStrategies(this IServiceCollection services)
    {
        return services.AddSingleton<IGetEquipmentQueryStrategyFactory, GetEquipmentQueryStrategyFactory>()
            .AddTransient<IGetEquipmentQueryStrategy, GetEquipmentQueryStrategy>();
    }

    /// <summary>
    /// Callers only need this one method. The registration order between the list and single reads
    /// does not matter, since neither depends on the other.
    /// </summary>
    internal static IServiceCollection AddEquipmentsConsentBusiness(this IServiceCollection services)
    {
        return services
            .AddGetEquipmentsStrategies()
            .AddGetEquipmentStrategies();
    }
}
