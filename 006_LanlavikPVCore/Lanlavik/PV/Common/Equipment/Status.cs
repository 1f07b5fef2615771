namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Status of an equipment maintenance.</summary>
    public enum Status
    {
        Draft = 1,
        Done = 2,
        Confirm = Done
    }
}
