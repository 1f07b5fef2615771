/*
 * Resolves a new external third strategy from an async scope, initializes it with the query and
 * returns it. Every strategy a caller receives already has its query and ContractId set.
 */
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThird.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThird;

internal sealed class GetExternalThirdQueryStrategyFactory : IGetExternalThirdQueryStrategyFactory
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public GetExternalThirdQueryStrategyFactory(IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    public async Task<IGetExternalThirdQueryStrategy> CreateAsync(GetExternalThirdQuery query)
    {
        await using var scope = _serviceScopeFactory.CreateAsyncScope();
        // The strategy is registered as transient, so each call gets a new instance and no two
        // queries share state.
        var strategy = scope.ServiceProvider.GetRequiredService<IGetExternalThirdQueryStrategy>();
        strategy.Initialize(query);
        return strategy;
    }
}
