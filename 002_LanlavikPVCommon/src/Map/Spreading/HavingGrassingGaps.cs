namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>Whether the spreading units kept have a grassing gap.</summary>
    public enum HavingGrassingGaps
    {
        No = 0,
        Yes = 1
    }
}
