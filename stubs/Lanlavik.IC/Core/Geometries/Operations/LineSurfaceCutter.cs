// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.LineSurfaceCutter: cuts a line by a
// surface; each piece of the line lies inside the surface, on its outline or outside it, and Extract gives the pieces
// whose position passes a test.
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    /// <summary>Where a piece lies against a surface.</summary>
    public enum PointPosition
    {
        Inside,
        Boundary,
        Outside
    }

    public class LineSurfaceCutter
    {
        private readonly List<Tuple<Geometry, PointPosition>> _pieces = new List<Tuple<Geometry, PointPosition>>();

        /// <summary>The surface cutting.</summary>
        public GeometryBase Surface { get; set; }

        /// <summary>The line cut.</summary>
        public GeometryBase Line { get; set; }

        /// <summary>Which points the surface covers: NonZero (the surface as it stands) or EvenOdd (the points inside an odd
        /// number of its rings).</summary>
        public WindingRules WindingRule { get; set; } = WindingRules.NonZero;

        /// <summary>Cuts the line in its pieces inside, on the outline of and outside the surface.</summary>
        public void Prepare()
        {
            _pieces.Clear();
            Geometry line = Line?.Geometry;
            Geometry surface = Covered(Surface?.Geometry);
            if (line == null || line.IsEmpty)
                return;
            if (surface == null || surface.IsEmpty)
            {
                _pieces.Add(Tuple.Create(line, PointPosition.Outside));
                return;
            }
            Geometry onBoundary = Lineal(line.Intersection(surface.Boundary));
            _pieces.Add(Tuple.Create(onBoundary, PointPosition.Boundary));
            _pieces.Add(Tuple.Create(Lineal(line.Intersection(surface)).Difference(onBoundary), PointPosition.Inside));
            _pieces.Add(Tuple.Create(Lineal(line.Difference(surface)), PointPosition.Outside));
        }

        /// <summary>The union of the pieces whose position passes the test (an empty geometry when none does).</summary>
        public GeometryBase Extract(Func<PointPosition, bool> predicate)
        {
            string srsId = Line?.SrsId;
            List<Geometry> kept = _pieces.Where(item => predicate(item.Item2) && !item.Item1.IsEmpty).Select(item => item.Item1).ToList();
            if (kept.Count == 0)
                return new GeometryBase(new GeometryFactory().CreateGeometryCollection(), srsId);
            Geometry result = kept.Count == 1 ? kept[0] : NetTopologySuite.Operation.Union.UnaryUnionOp.Union(kept);
            // The pieces that meet end to end are joined into one line.
            var merger = new NetTopologySuite.Operation.Linemerge.LineMerger();
            merger.Add(result);
            LineString[] lines = merger.GetMergedLineStrings().Cast<LineString>().ToArray();
            return GeometryBase.FromGeometry(lines.Length == 1 ? lines[0] : result.Factory.CreateMultiLineString(lines), srsId);
        }

        /// <summary>The lines of a geometry (its points left out).</summary>
        private static Geometry Lineal(Geometry geometry)
        {
            var lines = new List<LineString>();
            for (int i = 0; i < geometry.NumGeometries; i++)
            {
                Geometry part = geometry.GetGeometryN(i);
                if (part is LineString lineString && !lineString.IsEmpty)
                    lines.Add(lineString);
                else if (part is MultiLineString multiLineString)
                    lines.AddRange(Enumerable.Range(0, multiLineString.NumGeometries).Select(j => (LineString)multiLineString.GetGeometryN(j)));
            }
            return geometry.Factory.CreateMultiLineString(lines.ToArray());
        }

        /// <summary>The surface as the winding rule covers it.</summary>
        private Geometry Covered(Geometry surface)
        {
            if (surface == null || WindingRule != WindingRules.EvenOdd)
                return surface;
            Geometry covered = null;
            for (int i = 0; i < surface.NumGeometries; i++)
            {
                if (surface.GetGeometryN(i) is NetTopologySuite.Geometries.Polygon polygon)
                {
                    foreach (LinearRing ring in new[] { polygon.Shell }.Concat(polygon.Holes))
                    {
                        Geometry disc = surface.Factory.CreatePolygon(ring);
                        covered = covered == null ? disc : covered.SymmetricDifference(disc);
                    }
                }
            }
            return covered ?? surface;
        }
    }
}
