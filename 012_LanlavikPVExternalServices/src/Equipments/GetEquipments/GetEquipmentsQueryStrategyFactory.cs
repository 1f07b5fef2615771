/*
 * Resolves a new strategy from a fresh async service scope on each call and initializes it with
 * the query, so callers receive a strategy whose query and contract id are already set.
 */
using Lanlavik.PV.ExternalServices.Equipments.GetEquipments.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipments;

internal sealed class GetEquipmentsQueryStrategyFactory(IServiceScopeFactory serviceScopeFactory)
    : IGetEquipmentsQueryStrategyFactory
{
    public async Task<IGetEquipmentsQueryStrategy> CreateAsync(GetEquipmentsQuery query)
    {
        await using var scope = serviceScopeFactory.CreateAsyncScope();
        var strategy = scope.ServiceProvider.GetRequiredService<IGetEquipmentsQueryStrategy>();
        strategy.Initialize(query);
        return strategy;
    }
}
