/*
 * Builds a GetField strategy by resolving it from a fresh service scope and initialising it with
 * the query, so callers receive it already initialised.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField;

internal sealed class GetFieldQueryStrategyFactory(IServiceScopeFactory serviceScopeFactory)
    : IGetFieldQueryStrategyFactory
{
    public IGetFieldQueryStrategy Create(GetFieldQuery query)
    {
        using var scope = serviceScopeFactory.CreateScope();
        var strategy = scope.ServiceProvider.GetRequiredService<IGetFieldQueryStrategy>();
        strategy.Initialize(query);
        return strategy;
    }
}
