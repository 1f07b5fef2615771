// Stand-in for Lanlavik.IC.Core.Geometries.Parallelogram: a four-sided map shape with parallel opposite sides (a print zone is one).
using System;
using Lanlavik.IC.Common;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Geometries
{
    public class Parallelogram : Polygon
    {
        /// <summary>The parallelogram of the given polygon, whose shell runs A, B, C, D (and back to A).</summary>
        public Parallelogram(NetTopologySuite.Geometries.Polygon polygon, string srsId)
            : base(polygon, srsId)
        {
            Coordinate[] shell = polygon.Shell.Coordinates;
            PointA = new Point2d(shell[0].X, shell[0].Y);
            PointB = new Point2d(shell[1].X, shell[1].Y);
            PointC = new Point2d(shell[2].X, shell[2].Y);
            PointD = new Point2d(shell[3].X, shell[3].Y);
        }

        public Point2d PointA { get; }

        public Point2d PointB { get; }

        public Point2d PointC { get; }

        public Point2d PointD { get; }

        /// <summary>Length of the side A-B.</summary>
        public double LengthA => Math.Sqrt(Math.Pow(PointB.X - PointA.X, 2) + Math.Pow(PointB.Y - PointA.Y, 2));

        /// <summary>Length of the side B-C.</summary>
        public double LengthB => Math.Sqrt(Math.Pow(PointC.X - PointB.X, 2) + Math.Pow(PointC.Y - PointB.Y, 2));

        /// <summary>Angle of the side A-B to the X axis, in radians.</summary>
        public double Angle => Math.Atan2(PointB.Y - PointA.Y, PointB.X - PointA.X);

        /// <summary>Whether the polygon is a parallelogram: a closed shell of four corners whose opposite sides are equal vectors.</summary>
        public static bool IsParallelogram(NetTopologySuite.Geometries.Polygon polygon)
        {
            Coordinate[] s = polygon.Shell.Coordinates;
            if (polygon.NumInteriorRings != 0 || s.Length != 5)
            {
                return false;
            }
            const double tolerance = 1e-6;
            return Math.Abs((s[1].X - s[0].X) - (s[2].X - s[3].X)) < tolerance
                && Math.Abs((s[1].Y - s[0].Y) - (s[2].Y - s[3].Y)) < tolerance;
        }
    }
}
