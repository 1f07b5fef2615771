namespace Lanlavik.PV.Common.Map
{
    /// <summary>The geometry of the objects of a business kind (PV.ObjectBusinessKind.GeometryTypeId; the ids are chosen).</summary>
    public enum ObjectBusinessKindGeometryType
    {
        None = 0,
        Point = 1,
        LineString = 2,
        Polygon = 3,
        TwoDimensions = Polygon
    }
}
