using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFields.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFields;

/// <summary>
/// Provides a factory for creating initialized instances of <see cref="IGetFieldsQueryStrategy"/>.
/// This factory is registered as a singleton and resolves the strategy from a new scope for each call.
/// </summary>
internal sealed class GetFieldsQueryStrategyFactory(
    IServiceScopeFactory serviceScopeFactory
)
    : IGetFieldsQueryStrategyFactory
{
  /// <inheritdoc />
  public IGetFieldsQueryStrategy Create(GetFieldsQuery query)
  {
    // Each call gets its own scope, so the strategy is resolved apart from the singleton factory.
    using var scope = serviceScopeFactory.CreateScope();
    
    var strategy = scope.ServiceProvider.GetRequiredService<IGetFieldsQueryStrategy>();
    // Initialize runs here, so callers always receive a strategy whose ContractId and query are
    // already set.
    strategy.Initialize(query);
    return strategy;
  }
}
