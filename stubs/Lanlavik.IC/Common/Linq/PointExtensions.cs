// Stand-in for the maker's framework extension Lanlavik.IC.Common.Linq ToPoints: a sequence of points as a list (Points2d), which a
// transformation takes and gives back in the same order.
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Common.Linq
{
    public static class PointExtensions
    {
        /// <summary>The points of the sequence, in order, as a list.</summary>
        public static Points2d ToPoints(this IEnumerable<Point2d> points)
        {
            return new Points2d(points);
        }
    }
}
