namespace Lanlavik.PV.Common.Map
{
    /// <summary>Whether the entities kept must have a geometry, must have none, or either.</summary>
    public enum GeometryFilter
    {
        Dont_Care = 0,
        With = 1,
        Without = 2
    }
}
