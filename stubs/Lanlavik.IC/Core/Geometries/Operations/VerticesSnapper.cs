// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.VerticesSnapper: moves each vertex of a
// geometry onto the nearest vertex, within the tolerance, of the geometries it was run on before (since Reset), then
// keeps the vertices of this one for the next; with a tolerance of 0 the geometry is only kept as a reference. The
// geometry is changed in place.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class VerticesSnapper
    {
        private readonly List<Coordinate> _vertices = new List<Coordinate>();

        /// <summary>The snapping distance, in the units of the geometries.</summary>
        public double Tolerance { get; set; }

        /// <summary>Forgets the vertices of the geometries run on so far.</summary>
        public void Reset() => _vertices.Clear();

        public void Execute(GeometryBase geometry)
        {
            if (geometry?.Geometry == null || geometry.Geometry.IsEmpty)
                return;
            if (Tolerance > 0d && _vertices.Count != 0)
                geometry.Geometry = RingRewriter.Rewrite(geometry.Geometry, (coordinates, isRing) => coordinates.Select(Snap).ToArray());
            _vertices.AddRange(geometry.Geometry.Coordinates.Select(c => c.Copy()));
        }

        private Coordinate Snap(Coordinate coordinate)
        {
            Coordinate nearest = null;
            double best = Tolerance;
            foreach (Coordinate vertex in _vertices)
            {
                double distance = vertex.Distance(coordinate);
                if (distance <= best)
                {
                    best = distance;
                    nearest = vertex;
                }
            }
            return nearest == null ? coordinate : nearest.Copy();
        }
    }
}
