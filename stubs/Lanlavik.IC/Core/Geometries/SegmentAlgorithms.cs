// Stand-in for Lanlavik.IC.Core.Geometries.SegmentAlgorithms: computations on a segment of the plane.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Geometries
{
    public static class SegmentAlgorithms
    {
        /// <summary>The middle of the segment from a to b.</summary>
        public static Point2d Center(Point2d a, Point2d b) => new Point2d((a.X + b.X) / 2, (a.Y + b.Y) / 2);
    }
}
