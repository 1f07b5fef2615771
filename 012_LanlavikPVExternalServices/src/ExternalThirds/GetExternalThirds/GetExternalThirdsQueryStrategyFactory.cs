/*
 * Creates one strategy per query by resolving it from a new async service scope and calling
 * Initialize on it before returning it.
 */
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds;

internal sealed class GetExternalThirdsQueryStrategyFactory : IGetExternalThirdsQueryStrategyFactory
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public GetExternalThirdsQueryStrategyFactory(IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    public async Task<IGetExternalThirdsQueryStrategy> CreateAsync(GetExternalThirdsQuery query)
    {
        await using var scope = _serviceScopeFactory.CreateAsyncScope();

        var strategy = scope.ServiceProvider.GetRequiredService<IGetExternalThirdsQueryStrategy>();
        // Initialize throws on a null query, or on a ContractCode that Guid.Parse rejects, and
        // that exception reaches the caller of CreateAsync.
        strategy.Initialize(query);

        return strategy;
    }
}
