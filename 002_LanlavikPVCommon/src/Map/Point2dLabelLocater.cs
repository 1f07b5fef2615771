using Lanlavik.IC.Common;
using Lanlavik.IC.Core;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Places the label of a point on the point itself (the label move tool's locater of the points' labels); the
    /// centre of any other geometry.</summary>
    public class Point2dLabelLocater : ILabelLocater
    {
        public Point2d Locate(GeoObject geoObject)
        {
            NetTopologySuite.Geometries.Geometry geometry = geoObject?.Geometry?.Geometry;
            if (geometry == null || geometry.IsEmpty)
                return new Point2d(0, 0);
            NetTopologySuite.Geometries.Point point = geometry as NetTopologySuite.Geometries.Point ?? geometry.Centroid;
            return new Point2d(point.X, point.Y);
        }
    }
}
