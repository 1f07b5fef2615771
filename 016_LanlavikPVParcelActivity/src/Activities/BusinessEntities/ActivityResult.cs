/*
 * Pairs a list of activities with a total count stored separately, so it can differ from
 * Activities.Count.
 */
namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

public class ActivityResult(List<Activity> activities, int totalCount)
{
    public List<Activity> Activities { get; set; } = activities;
    public int TotalCount { get; set; } = totalCount;
}
