// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.SpikesRemover: takes out of the rings
// and lines of a geometry the repeated vertices and the spikes (a vertex the edges reach and leave along the same line,
// back the way they came); the geometry is changed in place.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class SpikesRemover : IGeometryVisitor
    {
        public void Visit(GeometryBase geometry)
        {
            if (geometry?.Geometry == null || geometry.Geometry.IsEmpty)
                return;
            geometry.Geometry = RingRewriter.Rewrite(geometry.Geometry, Remove);
        }

        private static Coordinate[] Remove(Coordinate[] coordinates, bool isRing)
        {
            var points = new List<Coordinate>(coordinates);
            if (isRing && points.Count > 1)
                points.RemoveAt(points.Count - 1);
            bool changed = true;
            while (changed && points.Count >= 3)
            {
                changed = false;
                for (int i = points.Count - 1; i > 0; i--)
                {
                    if (points[i].Equals2D(points[i - 1]))
                    {
                        points.RemoveAt(i);
                        changed = true;
                    }
                }
                if (isRing && points.Count > 1 && points[0].Equals2D(points[points.Count - 1]))
                {
                    points.RemoveAt(points.Count - 1);
                    changed = true;
                }
                int count = points.Count;
                for (int i = isRing ? 0 : 1; i < (isRing ? count : count - 1) && points.Count >= 3; i++)
                {
                    int n = points.Count;
                    Coordinate previous = points[(i - 1 + n) % n], vertex = points[i % n], next = points[(i + 1) % n];
                    if (IsSpike(previous, vertex, next))
                    {
                        points.RemoveAt(i % n);
                        changed = true;
                        break;
                    }
                }
            }
            if (isRing && points.Count > 0)
                points.Add(points[0].Copy());
            return points.ToArray();
        }

        /// <summary>Whether the edges go from <paramref name="previous"/> to <paramref name="vertex"/> and back along the same
        /// line (the three points aligned, the next one on the side of the previous one).</summary>
        private static bool IsSpike(Coordinate previous, Coordinate vertex, Coordinate next)
        {
            double ax = previous.X - vertex.X, ay = previous.Y - vertex.Y, bx = next.X - vertex.X, by = next.Y - vertex.Y;
            double lengths = System.Math.Sqrt((ax * ax + ay * ay) * (bx * bx + by * by));
            if (lengths == 0d)
                return false;
            double cross = ax * by - ay * bx, dot = ax * bx + ay * by;
            return dot > 0d && System.Math.Abs(cross) <= 1e-12 * lengths;
        }
    }
}
