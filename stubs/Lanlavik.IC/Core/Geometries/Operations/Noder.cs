// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.Noder: puts a vertex in every
// geometry of a list wherever an edge of another crosses or touches its edges, so that they share their nodes; the
// geometries are changed in place.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Overlay.Snap;
using NetTopologySuite.Operation.Union;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class Noder
    {
        public IList<GeometryBase> Geometries { get; set; }

        public void Execute()
        {
            List<Geometry> lines = Geometries
                .Where(item => item.Geometry != null && !item.Geometry.IsEmpty)
                .Select(item => item.Geometry is IPolygonal ? item.Geometry.Boundary : item.Geometry)
                .ToList();
            if (lines.Count < 2)
            {
                return;
            }

            // The union of all the linework is noded at every crossing; snapping each geometry to its vertices, within
            // a distance far below any real one, inserts those nodes in its own edges.
            Geometry noded = UnaryUnionOp.Union(lines);
            foreach (GeometryBase item in Geometries.Where(item => item.Geometry != null && !item.Geometry.IsEmpty))
            {
                double tolerance = GeometrySnapper.ComputeSizeBasedSnapTolerance(item.Geometry);
                item.Geometry = new GeometrySnapper(item.Geometry).SnapTo(noded, tolerance);
            }
        }
    }
}
