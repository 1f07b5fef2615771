namespace Lanlavik.PV.ParcelActivity.Activities.Enums;

/// <summary>
/// Values are powers of two so statuses can be combined; Undefined is zero and tests false against
/// every flag.
/// </summary>
[Flags]
public enum ActionStatuses
{
    Undefined = 0,
    Realized = 1,
    Planned = 2,
    Advised = 4
}
