// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.PolygonAutoSplitter: cuts a polygon
// into pieces of given areas, one after the other from its west side, each cut a north-south line placed so that the
// piece has its area (within the tolerance); the last piece takes what remains.
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class PolygonAutoSplitter
    {
        private const int MaxIterations = 100;

        /// <summary>The relative error allowed on the area of a piece (0.001: one thousandth of it).</summary>
        public double Tolerance { get; set; } = 0.001;

        /// <summary>
        /// The pieces of the polygon, in the order of the areas: a piece per area while some of the polygon remains,
        /// an area at least as large as what remains (double.MaxValue for the last) taking all of it.
        /// </summary>
        public PolygonAutoSplitterResult Execute(GeometryBase polygon, IList<double> areas)
        {
            if (polygon == null)
                throw new ArgumentNullException(nameof(polygon));
            if (areas == null)
                throw new ArgumentNullException(nameof(areas));

            var result = new PolygonAutoSplitterResult();
            Geometry remaining = polygon.Geometry;
            foreach (double area in areas)
            {
                if (remaining == null || remaining.IsEmpty)
                    break;

                if (area >= remaining.Area * (1 - Tolerance))
                {
                    result.Geometries.Add(ToGeometryBase(remaining, polygon.SrsId));
                    remaining = null;
                    break;
                }

                Geometry piece = CutWest(remaining, area);
                result.Geometries.Add(ToGeometryBase(piece, polygon.SrsId));
                remaining = remaining.Difference(piece);
            }

            return result;
        }

        private Geometry CutWest(Geometry geometry, double area)
        {
            Envelope envelope = geometry.EnvelopeInternal;
            double low = envelope.MinX;
            double high = envelope.MaxX;
            Geometry piece = geometry.Factory.CreatePolygon();
            for (int i = 0; i < MaxIterations; i++)
            {
                double x = (low + high) / 2;
                piece = geometry.Intersection(WestBox(geometry.Factory, envelope, x));
                double error = piece.Area - area;
                if (Math.Abs(error) <= area * Tolerance)
                    break;
                if (error < 0)
                    low = x;
                else
                    high = x;
            }

            return piece;
        }

        private static Geometry WestBox(GeometryFactory factory, Envelope envelope, double x)
        {
            return factory.ToGeometry(new Envelope(envelope.MinX - 1, x, envelope.MinY - 1, envelope.MaxY + 1));
        }

        private static GeometryBase ToGeometryBase(Geometry geometry, string srsId)
        {
            return GeometryBase.FromWKB(new WKBWriter().Write(geometry), srsId);
        }
    }

    /// <summary>The pieces a <see cref="PolygonAutoSplitter"/> cut.</summary>
    public class PolygonAutoSplitterResult
    {
        public List<GeometryBase> Geometries { get; } = new List<GeometryBase>();
    }
}
