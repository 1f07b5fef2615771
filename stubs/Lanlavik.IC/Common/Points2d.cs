// Stand-in for the maker's framework class Lanlavik.IC.Common.Points2d: a list of points (an outline, a line), as the
// transformations and the geometries take them.
using System.Collections.Generic;

namespace Lanlavik.IC.Common
{
    public class Points2d : List<Point2d>
    {
        public Points2d()
        {
        }

        public Points2d(IEnumerable<Point2d> points) : base(points)
        {
        }
    }
}
