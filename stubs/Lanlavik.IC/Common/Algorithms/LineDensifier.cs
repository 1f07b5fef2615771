// Stand-in for the maker's framework class Lanlavik.IC.Common.Algorithms.LineDensifier: puts points along the edges of an
// outline, so that it keeps following its true course once moved to another spatial reference system.
using System;
using System.Collections.Generic;

namespace Lanlavik.IC.Common.Algorithms
{
    public static class LineDensifier
    {
        /// <summary>
        /// The closed outline through the points, each edge cut into pieces no longer than <paramref name="step"/>; edges
        /// shorter than <paramref name="tolerance"/> are not cut.
        /// </summary>
        public static List<Point2d> Outline(IList<Point2d> points, double step, double tolerance)
        {
            var outline = new List<Point2d>();
            for (int i = 0; i < points.Count; i++)
            {
                Point2d from = points[i], to = points[(i + 1) % points.Count];
                outline.Add(from);
                double length = Math.Sqrt((to.X - from.X) * (to.X - from.X) + (to.Y - from.Y) * (to.Y - from.Y));
                if (length <= tolerance)
                    continue;
                int pieces = (int)Math.Ceiling(length / step);
                for (int j = 1; j < pieces; j++)
                {
                    double t = (double)j / pieces;
                    outline.Add(new Point2d(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t));
                }
            }
            return outline;
        }
    }
}
