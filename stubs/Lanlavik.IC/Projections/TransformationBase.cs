// Stand-in for the maker's framework class Lanlavik.IC.Projections.TransformationBase: a transformation between two
// spatial reference systems, of one point or of a run of points in place.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Projections
{
    public abstract class TransformationBase : ICoordinateTransformation
    {
        public abstract Point2d Forward(Point2d point);

        /// <summary>The box around the rectangle moved (see CoordinateTransformationExtensions.Forward).</summary>
        public Rectangle2d Forward(Rectangle2d rect) => CoordinateTransformationExtensions.Forward(this, rect);

        /// <summary>The points transformed, in the same order and number.</summary>
        public Points2d Forward(System.Collections.Generic.List<Point2d> points)
        {
            return new Points2d(points.ConvertAll(Forward));
        }

        /// <summary>Transforms the count points of the array from index on, in place.</summary>
        public void Forward(Point2d[] points, int index, int count)
        {
            for (int i = index; i < index + count; i++)
            {
                points[i] = Forward(points[i]);
            }
        }
    }
}
