/*
 * Resolves a strategy from a new async scope and calls Initialize with the query before returning
 * it. Callers therefore always get a strategy that is ready for Execute.
 */
using Lanlavik.PV.ExternalServices.Equipments.GetEquipment.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipment;

internal sealed class GetEquipmentQueryStrategyFactory : IGetEquipmentQueryStrategyFactory
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public GetEquipmentQueryStrategyFactory(IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    public async Task<IGetEquipmentQueryStrategy> CreateAsync(GetEquipmentQuery query)
    {
        await using var scope = _serviceScopeFactory.CreateAsyncScope();
        // Because the strategy is registered as transient, each call gets a new instance, so
        // queries never share a stored query.
        var strategy = scope.ServiceProvider.GetRequiredService<IGetEquipmentQueryStrategy>();
        strategy.Initialize(query);
        return strategy;
    }
}
