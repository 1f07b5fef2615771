namespace Lanlavik.PV.Common.Map
{
    /// <summary>Whether the entities kept must have a geometry, must have none, or either; None is no rule: the query builders build no query from it.</summary>
    public enum GeometryFilter
    {
        None = 0,
        Dont_Care = 1,
        With = 2,
        Without = 3,

        // The names the map loaders give "with a geometry".
        On = With,
        WithGeometry = With,
        Polygon = With,
        Normalized = With,
        /// <summary>The plant islets a geometry is searched among: those with a geometry.</summary>
        Intersects = With
    }
}
