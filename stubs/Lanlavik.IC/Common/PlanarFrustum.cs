// Stand-in for the maker's framework class Lanlavik.IC.Common.PlanarFrustum: the part of a plane a view shows, a
// quadrilateral (a rectangle, or a trapezium when the view is tilted) given by its four corners.
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Common
{
    public class PlanarFrustum
    {
        private readonly List<Point2d> _points = new List<Point2d>();

        /// <summary>Sets the four corners, in order around the quadrilateral; when ordered is false they are put in order
        /// around their centre first.</summary>
        public void Set(bool ordered, Point2d first, Point2d second, Point2d third, Point2d fourth)
        {
            _points.Clear();
            _points.AddRange(new[] { first, second, third, fourth });
            if (!ordered)
            {
                double centreX = _points.Average(p => p.X), centreY = _points.Average(p => p.Y);
                List<Point2d> sorted = _points.OrderBy(p => System.Math.Atan2(p.Y - centreY, p.X - centreX)).ToList();
                _points.Clear();
                _points.AddRange(sorted);
            }
        }

        /// <summary>The corners, in order.</summary>
        public List<Point2d> GetPoints() => _points.ToList();

        /// <summary>The box around the quadrilateral.</summary>
        public Rectangle2d Bounding => Rectangle2d.GetBounding(_points);

        /// <summary>Whether the point is inside the quadrilateral or on its edge.</summary>
        public bool IsInside(Point2d point)
        {
            if (_points.Count < 3)
                return false;
            bool inside = false;
            for (int i = 0, j = _points.Count - 1; i < _points.Count; j = i++)
            {
                Point2d a = _points[i], b = _points[j];
                double cross = (b.X - a.X) * (point.Y - a.Y) - (b.Y - a.Y) * (point.X - a.X);
                if (cross == 0 && point.X >= System.Math.Min(a.X, b.X) && point.X <= System.Math.Max(a.X, b.X)
                    && point.Y >= System.Math.Min(a.Y, b.Y) && point.Y <= System.Math.Max(a.Y, b.Y))
                    return true;
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }
    }
}
