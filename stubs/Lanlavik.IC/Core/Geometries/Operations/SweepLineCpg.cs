// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.SweepLineCpg: the planar graph of the
// surfaces of a list of geometries; each face of it knows the set of the indexes (in the list) of the geometries that
// cover it, and Extract gives the union of the faces whose set passes a test (for two inputs: set {0, 1} is their
// intersection, a count of 1 their symmetric difference, {0} the first less the second).
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Collections;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Polygonize;
using NetTopologySuite.Operation.Union;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class SweepLineCpg
    {
        private readonly List<Tuple<Geometry, TreeSet<int>>> _faces = new List<Tuple<Geometry, TreeSet<int>>>();
        private GeometryFactory _factory = new GeometryFactory();

        public IList<GeometryBase> Geometries { get; set; }

        /// <summary>False: faces are taken as the surfaces they are, without the checks of the OGC model.</summary>
        public bool OgcConformant { get; set; }

        /// <summary>
        /// Which points a geometry covers: NonZero (its surface as it stands), or EvenOdd (the points inside an odd number of
        /// its rings, so that parts of one polygon overlapping each other cancel out).
        /// </summary>
        public WindingRules WindingRule { get; set; } = WindingRules.NonZero;

        /// <summary>The empty set of indexes, to build the sets compared with.</summary>
        public TreeSet<int> EmptySet => TreeSet<int>.Empty;

        /// <summary>Builds the faces of the current geometries and their covering sets.</summary>
        public void Prepare()
        {
            _faces.Clear();
            List<Geometry> surfaces = Geometries.Select(item => item.Geometry).ToList();
            List<Geometry> lines = surfaces.Where(item => item is IPolygonal && !item.IsEmpty).Select(item => item.Boundary).ToList();
            if (lines.Count == 0)
            {
                return;
            }
            _factory = lines[0].Factory;

            var polygonizer = new Polygonizer();
            polygonizer.Add(UnaryUnionOp.Union(lines));
            foreach (Geometry face in polygonizer.GetPolygons())
            {
                if (face.Area <= 0d)
                {
                    continue;
                }
                NetTopologySuite.Geometries.Point inside = face.InteriorPoint;
                TreeSet<int> cover = EmptySet;
                for (int i = 0; i < surfaces.Count; i++)
                {
                    if (surfaces[i] is IPolygonal && !surfaces[i].IsEmpty && Covers(surfaces[i], inside))
                    {
                        cover = cover.Add(i);
                    }
                }
                // A face no surface covers (a hole, or a part cancelled out) is outside all of them: never extracted.
                if (cover.Count != 0)
                {
                    _faces.Add(Tuple.Create(face, cover));
                }
            }
        }

        /// <summary>The union of the faces whose covering set passes the test (an empty geometry when none does).</summary>
        private bool Covers(Geometry surface, NetTopologySuite.Geometries.Point inside)
        {
            if (WindingRule == WindingRules.Positive)
                return Winding(surface, inside) > 0;
            if (WindingRule != WindingRules.EvenOdd)
                return surface.Covers(inside);
            int rings = 0;
            for (int i = 0; i < surface.NumGeometries; i++)
            {
                if (surface.GetGeometryN(i) is NetTopologySuite.Geometries.Polygon polygon)
                {
                    foreach (LinearRing ring in new[] { polygon.Shell }.Concat(polygon.Holes))
                    {
                        if (NetTopologySuite.Algorithm.PointLocation.IsInRing(inside.Coordinate, ring.Coordinates))
                            rings++;
                    }
                }
            }
            return rings % 2 == 1;
        }

        /// <summary>The winding number of the point in the surface, its shells counting +1 and its holes -1 (as the OGC model
        /// orients them).</summary>
        private static int Winding(Geometry surface, NetTopologySuite.Geometries.Point inside)
        {
            int winding = 0;
            for (int i = 0; i < surface.NumGeometries; i++)
            {
                if (surface.GetGeometryN(i) is NetTopologySuite.Geometries.Polygon polygon)
                {
                    if (NetTopologySuite.Algorithm.PointLocation.IsInRing(inside.Coordinate, polygon.Shell.Coordinates))
                        winding++;
                    foreach (LinearRing hole in polygon.Holes)
                    {
                        if (NetTopologySuite.Algorithm.PointLocation.IsInRing(inside.Coordinate, hole.Coordinates))
                            winding--;
                    }
                }
            }
            return winding;
        }

        public GeometryBase Extract(Func<TreeSet<int>, bool> predicate)
        {
            string srsId = Geometries.Count > 0 ? Geometries[0].SrsId : null;
            List<Geometry> kept = _faces.Where(item => predicate(item.Item2)).Select(item => item.Item1).ToList();
            Geometry result = kept.Count == 0 ? _factory.CreateGeometryCollection() : UnaryUnionOp.Union(kept);
            return result switch
            {
                NetTopologySuite.Geometries.Polygon polygon => new Polygon(polygon, srsId),
                NetTopologySuite.Geometries.MultiPolygon multiPolygon => new MultiPolygon(multiPolygon, srsId),
                _ => new GeometryBase(result, srsId)
            };
        }
    }
}
