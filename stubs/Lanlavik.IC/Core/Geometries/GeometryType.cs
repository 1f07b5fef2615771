// Stand-in for the maker's framework enum Lanlavik.IC.Core.Geometries.GeometryType: the kind of a map geometry.
namespace Lanlavik.IC.Core.Geometries
{
    public enum GeometryType
    {
        None = 0,
        Point = 1,
        Line = 2,
        LineString = 3,
        Polyline = 4,
        Polygon = 5,
        MultiPolygon = 6,
        Rectangle = 7,
        Circle = 8,
        Ellipse = 9,
        Raster = 10,
        Surface = 11,
        Triangle = 12,
        Ring = 13,
        SegmentedPolygon = 14,
        CurvedPolygon = 15,
        MultiPoint = 16,
        MultiLine = 17,
        CurvePolygon = 18,
        /// <summary>A raster cut in tiles (a grid of images).</summary>
        Grid = 19,
        /// <summary>A raster of one image, with no grid.</summary>
        GridelessImage = 20,
        /// <summary>A rectangle whose corners were moved.</summary>
        ModifiedRectangle = 21,
        /// <summary>A raster read from a source of its own (an image file, a tile service).</summary>
        RasterEx = 22,
        /// <summary>A rectangle drawn from its top left corner.</summary>
        RectangleFromTopLeftPoint = 23,
        /// <summary>The rectangle of a zoom box.</summary>
        RectangleZoomBox = 24,
        /// <summary>The upper-case name of <see cref="Polygon"/>.</summary>
        POLYGON = Polygon,
        /// <summary>The OGC name of <see cref="MultiLine"/>.</summary>
        MultiLineString = MultiLine,
        /// <summary>A surface (a polygon).</summary>
        Area = Polygon,
        LineArea = 19,
        PointArea = 20,
        PolygonArea = 21
    }
}
