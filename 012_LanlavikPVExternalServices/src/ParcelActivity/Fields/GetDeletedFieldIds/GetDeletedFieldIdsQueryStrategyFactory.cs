/*
 * Resolves a strategy from a new async DI scope, initializes it with the query and returns it. The
 * scope is disposed before the method returns, including when resolution or Initialize throws.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds;

internal sealed class GetDeletedFieldIdsQueryStrategyFactory(IServiceScopeFactory serviceScopeFactory) : IGetDeletedFieldIdsQueryStrategyFactory
{
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;

    public async Task<IGetDeletedFieldIdsQueryStrategy> CreateAsync(GetDeletedFieldIdsQuery query)
    {
        var scope = _serviceScopeFactory.CreateAsyncScope();
        try
        {
            var strategy = scope.ServiceProvider.GetRequiredService<IGetDeletedFieldIdsQueryStrategy>();
            // Initialize can throw on a null query or an unparsable contract code, and the finally
            // block still disposes the scope.
            strategy.Initialize(query);
            return strategy;
        }
        finally
        {
            await scope.DisposeAsync();
        }
    }
}
