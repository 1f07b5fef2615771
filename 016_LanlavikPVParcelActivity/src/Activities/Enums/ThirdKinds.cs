namespace Lanlavik.PV.ParcelActivity.Activities.Enums;

/// <summary>
/// Kinds of a third working on an activity.
/// </summary>
public enum ThirdKinds
{
    Undefined = 0,
    FarmLabor = 1,
    WorkProvider = 2
}
