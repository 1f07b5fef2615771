namespace Lanlavik.PV.ParcelActivity.Activities.Enums;

/// <summary>
/// Where an activity comes from (its SourceCode).
/// </summary>
public enum ActivitySourceKind
{
    ParcelActivity = 1,
    Isapreco = 2
}
