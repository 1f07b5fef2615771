namespace Lanlavik.PV.ParcelActivity.Activities.Enums;

/// <summary>
/// Status of an activity as stored in PV.Action.ActionStatusId (finished = realized, draft = planned).
/// </summary>
public enum StatusKind
{
    Finished = 1,
    Draft = 2,
    Deleted = 4
}
