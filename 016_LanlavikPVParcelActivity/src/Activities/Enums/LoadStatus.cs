namespace Lanlavik.PV.ParcelActivity.Activities.Enums;

/// <summary>
/// Which activities a list loads (the v1 "status" parameter, 1-7): drafts 1, finished 2, deleted 4 and their sums.
/// </summary>
public enum LoadStatus
{
    draftsOnly = 1,
    finishedOnly = 2,
    draftsAndFinished = 3,
    deleted = 4,
    deletedAndDrafts = 5,
    deletedAndFinished = 6,
    all = 7
}
