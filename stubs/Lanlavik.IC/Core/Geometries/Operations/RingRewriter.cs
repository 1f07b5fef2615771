// Part of the stand-in of the maker's framework (Lanlavik.IC.Core.Geometries.Operations): rebuilds the rings and lines of
// a geometry through a function of their coordinates, the kind of the geometry kept (used by the vertex operations).
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    internal static class RingRewriter
    {
        /// <summary>The geometry with each ring and line's coordinates passed through <paramref name="rewrite"/> (its second
        /// argument: true for a ring, whose first and last coordinates are the same); a ring left with fewer than four
        /// coordinates, or a line with fewer than two, is dropped.</summary>
        public static Geometry Rewrite(Geometry geometry, Func<Coordinate[], bool, Coordinate[]> rewrite)
        {
            GeometryFactory factory = geometry.Factory;
            switch (geometry)
            {
                case NetTopologySuite.Geometries.Polygon polygon:
                    {
                        LinearRing shell = Ring(factory, polygon.Shell.Coordinates, rewrite);
                        if (shell == null)
                            return factory.CreatePolygon();
                        LinearRing[] holes = polygon.Holes.Select(hole => Ring(factory, hole.Coordinates, rewrite)).Where(hole => hole != null).ToArray();
                        return factory.CreatePolygon(shell, holes);
                    }
                case NetTopologySuite.Geometries.MultiPolygon multiPolygon:
                    {
                        NetTopologySuite.Geometries.Polygon[] polygons = Enumerable.Range(0, multiPolygon.NumGeometries)
                            .Select(i => (NetTopologySuite.Geometries.Polygon)Rewrite(multiPolygon.GetGeometryN(i), rewrite))
                            .Where(polygon => !polygon.IsEmpty).ToArray();
                        return factory.CreateMultiPolygon(polygons);
                    }
                case LinearRing ring:
                    return Ring(factory, ring.Coordinates, rewrite) ?? (Geometry)factory.CreateLineString();
                case LineString line:
                    {
                        Coordinate[] coordinates = rewrite(line.Coordinates.Select(c => c.Copy()).ToArray(), false);
                        return coordinates.Length < 2 ? factory.CreateLineString() : factory.CreateLineString(coordinates);
                    }
                case GeometryCollection collection:
                    return factory.BuildGeometry(Enumerable.Range(0, collection.NumGeometries).Select(i => Rewrite(collection.GetGeometryN(i), rewrite)).Where(part => !part.IsEmpty).ToList());
                default:
                    return geometry;
            }
        }

        private static LinearRing Ring(GeometryFactory factory, Coordinate[] coordinates, Func<Coordinate[], bool, Coordinate[]> rewrite)
        {
            List<Coordinate> ring = rewrite(coordinates.Select(c => c.Copy()).ToArray(), true).ToList();
            if (ring.Count > 0 && !ring[0].Equals2D(ring[ring.Count - 1]))
                ring.Add(ring[0].Copy());
            return ring.Count < 4 ? null : factory.CreateLinearRing(ring.ToArray());
        }
    }
}
