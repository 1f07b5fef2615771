// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.InteriorPointFinder: finds a point
// lying inside the geometry visited (NetTopologySuite's interior point).
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class InteriorPointFinder : IGeometryVisitor
    {
        public Point2d Result { get; private set; }

        public void Visit(GeometryBase geometry)
        {
            var point = geometry.Geometry.InteriorPoint;
            Result = new Point2d(point.X, point.Y);
        }
    }
}
