namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Status of an equipment maintenance.</summary>
    public enum Status
    {
        Draft = 1,
        Done = 2,
        Confirm = Done,
        // The engine reads the maintenances of status 1 (its SQL names the number) for their supply consumption.
        Planned = Draft,
        Started = Draft,
        Complete = Done
    }
}
