// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Surface: a geometry with an area (a polygon or several).
using System.Collections.Generic;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Geometries
{
    public abstract class Surface : CollectionableGeometryBase
    {
        protected Surface(NetTopologySuite.Geometries.Geometry geometry, string srsId) : base(geometry, srsId)
        {
        }

        /// <summary>
        /// The rings of the surface, polygon by polygon, each outer ring before its holes; a ring's points without the
        /// point that closes it.
        /// </summary>
        public List<List<Point2d>> GetContours()
        {
            var contours = new List<List<Point2d>>();
            if (Geometry == null)
                return contours;
            for (int i = 0; i < Geometry.NumGeometries; i++)
            {
                if (Geometry.GetGeometryN(i) is not NetTopologySuite.Geometries.Polygon polygon || polygon.IsEmpty)
                    continue;
                contours.Add(ToPoints(polygon.Shell));
                foreach (NetTopologySuite.Geometries.LinearRing hole in polygon.Holes)
                    contours.Add(ToPoints(hole));
            }
            return contours;
        }

        private static List<Point2d> ToPoints(NetTopologySuite.Geometries.LineString ring)
        {
            var points = new List<Point2d>();
            NetTopologySuite.Geometries.Coordinate[] coordinates = ring.Coordinates;
            for (int i = 0; i < coordinates.Length - 1; i++)
                points.Add(new Point2d(coordinates[i].X, coordinates[i].Y));
            return points;
        }
    }
}
