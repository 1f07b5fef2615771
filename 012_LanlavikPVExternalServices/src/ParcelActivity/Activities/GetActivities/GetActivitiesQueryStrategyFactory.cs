/*
 * Builds an activities query strategy for each call. It resolves a transient strategy from a newly
 * created async scope, initializes it with the query so that Execute can run, and returns it.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivities.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivities;

internal sealed class GetActivitiesQueryStrategyFactory(IServiceScopeFactory serviceProvider) : IGetActivitiesQueryStrategyFactory
{
    private readonly IServiceScopeFactory _serviceProvider = serviceProvider;

    public async Task<IGetActivitiesQueryStrategy> CreateAsync(GetActivitiesQuery query)
    {
        await using AsyncServiceScope scope = _serviceProvider.CreateAsyncScope();

        IGetActivitiesQueryStrategy strategy = scope.ServiceProvider.GetRequiredService<IGetActivitiesQueryStrategy>();
        strategy.Initialize(query);

        return strategy;
    }
}
