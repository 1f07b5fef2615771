// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.PointIsInsideGeo: whether a point (in
// the system of the geometry visited) lies inside it, its boundary included.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class PointIsInsideGeo : IGeometryVisitor
    {
        /// <summary>The point, in the system of the geometries visited.</summary>
        public Point2d PosGeoSrs { get; set; }

        /// <summary>True when the last geometry visited holds the point.</summary>
        public bool Result { get; private set; }

        public void Visit(GeometryBase geometry)
        {
            Result = geometry?.Geometry != null && !geometry.Geometry.IsEmpty
                     && geometry.Geometry.Covers(new NetTopologySuite.Geometries.Point(PosGeoSrs.X, PosGeoSrs.Y));
        }
    }
}
