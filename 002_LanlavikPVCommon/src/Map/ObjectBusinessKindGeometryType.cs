namespace Lanlavik.PV.Common.Map
{
    /// <summary>The geometry of the objects of a business kind (the MapObjectKindId column, read into the map engine's GeometryType too: the numbers are those of Lanlavik.IC.Core.Geometries.GeometryType).</summary>
    public enum ObjectBusinessKindGeometryType
    {
        None = 0,
        Point = 1,
        LineString = 3,
        Polygon = 5,
        TwoDimensions = Polygon,
        GeoPoint = Point,
        GeoLine = LineString,
        GeoSurface = Polygon,
        GeoArea = 11,
        GeoEllipse = 9,
        GeoPolyline = 4,
        GeoRect = 7
    }
}
