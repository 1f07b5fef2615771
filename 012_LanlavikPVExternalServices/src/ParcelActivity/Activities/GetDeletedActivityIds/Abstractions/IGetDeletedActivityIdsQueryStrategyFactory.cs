/*
 * Builds, asynchronously, the strategy that returns deleted activity ids for a given query.
 */
namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds.Abstractions;

public interface IGetDeletedActivityIdsQueryStrategyFactory
{
    Task<IGetDeletedActivityIdsQueryStrategy> CreateAsync(GetDeletedActivityIdsQuery query);
}
