namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>What a unit is used for, stored as its code.</summary>
    public enum UnitUsage
    {
        Undefined = 0
    }
}
