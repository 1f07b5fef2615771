/*
 * Builds, asynchronously, the strategy for fetching one activity from its query.
 */
namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity.Abstractions;

public interface IGetActivityQueryStrategyFactory
{
    Task<IGetActivityQueryStrategy> CreateAsync(GetActivityQuery query);
}
