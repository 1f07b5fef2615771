namespace Lanlavik.PV.Common.Map
{
    /// <summary>Whether the entities kept must have a geometry, must have none, or either; None sets no geometry rule at all.</summary>
    public enum GeometryFilter
    {
        None = 0,
        Dont_Care = 1,
        With = 2,
        Without = 3
    }
}
