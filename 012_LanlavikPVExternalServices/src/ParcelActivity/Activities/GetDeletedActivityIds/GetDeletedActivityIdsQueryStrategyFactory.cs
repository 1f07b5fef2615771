/*
 * Creates a deleted-activity-ids strategy: it opens an async service scope, resolves the transient
 * strategy from it, and initializes it with the query so that ContractId and the stored query are
 * set before the handler reads them.
 */
using System.Threading.Tasks;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds;

internal sealed class GetDeletedActivityIdsQueryStrategyFactory(IServiceScopeFactory serviceScopeFactory)
    : IGetDeletedActivityIdsQueryStrategyFactory
{
    public async Task<IGetDeletedActivityIdsQueryStrategy> CreateAsync(GetDeletedActivityIdsQuery query)
    {
        await using var scope = serviceScopeFactory.CreateAsyncScope();

        var strategy = scope.ServiceProvider.GetRequiredService<IGetDeletedActivityIdsQueryStrategy>();
        strategy.Initialize(query);
        return strategy;
    }
}
