// Stand-in for the maker's framework extensions of Lanlavik.IC.Projections.ICoordinateTransformation: a rectangle moved
// to another spatial reference system.
using System;
using System.Linq;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Projections
{
    public static class CoordinateTransformationExtensions
    {
        /// <summary>The box around the rectangle moved (its corners and the middles of its sides).</summary>
        public static Rectangle2d Forward(this ICoordinateTransformation transformation, Rectangle2d rect)
        {
            double midX = (rect.Left + rect.Right) / 2, midY = (rect.Bottom + rect.Top) / 2;
            Point2d[] points = new[]
            {
                new Point2d(rect.Left, rect.Bottom), new Point2d(rect.Right, rect.Bottom), new Point2d(rect.Right, rect.Top), new Point2d(rect.Left, rect.Top),
                new Point2d(midX, rect.Bottom), new Point2d(rect.Right, midY), new Point2d(midX, rect.Top), new Point2d(rect.Left, midY)
            }.Select(transformation.Forward).ToArray();
            return new Rectangle2d { Left = points.Min(p => p.X), Right = points.Max(p => p.X), Bottom = points.Min(p => p.Y), Top = points.Max(p => p.Y) };
        }
    }
}
