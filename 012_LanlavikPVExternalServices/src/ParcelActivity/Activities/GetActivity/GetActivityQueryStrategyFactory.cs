/*
 * Builds a get-activity strategy by resolving it from a newly created async service scope and
 * initializing it with the query, then returns it for the handler to pass to the consent tool.
 */
using System.Threading.Tasks;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity;

internal sealed class GetActivityQueryStrategyFactory(IServiceScopeFactory serviceScopeFactory)
    : IGetActivityQueryStrategyFactory
{
    public async Task<IGetActivityQueryStrategy> CreateAsync(GetActivityQuery query)
    {
        await using var scope = serviceScopeFactory.CreateAsyncScope();

        var strategy = scope.ServiceProvider.GetRequiredService<IGetActivityQueryStrategy>();
        strategy.Initialize(query);
        return strategy;
    }
}
