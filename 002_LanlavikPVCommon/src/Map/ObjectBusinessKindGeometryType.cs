namespace Lanlavik.PV.Common.Map
{
    /// <summary>The geometry of the objects of a business kind (PV.ObjectBusinessKind.GeometryTypeId; the ids are chosen).</summary>
    public enum ObjectBusinessKindGeometryType
    {
        None = 0,
        Point = 1,
        LineString = 2,
        Polygon = 3,
        TwoDimensions = Polygon,
        GeoPoint = Point,
        GeoLine = LineString,
        GeoSurface = Polygon,
        GeoArea = 4,
        GeoEllipse = 5,
        GeoPolyline = 6,
        GeoRect = 7
    }
}
