/*
 * Builds, asynchronously, the list strategy for a given activities query.
 */
namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivities.Abstractions;

public interface IGetActivitiesQueryStrategyFactory
{
    Task<IGetActivitiesQueryStrategy> CreateAsync(GetActivitiesQuery query);
}
