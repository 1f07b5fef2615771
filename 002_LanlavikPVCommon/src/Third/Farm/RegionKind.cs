namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>The PER region of a farm (its region kind id), which sets the meadow objective.</summary>
    public enum RegionKind
    {
        PMPE = 1,
        MO = 2
    }
}
