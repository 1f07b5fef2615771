// Stand-in for the maker's framework struct Lanlavik.IC.Common.Vector2d: a displacement of the plane, added to a point.
namespace Lanlavik.IC.Common
{
    public struct Vector2d
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>The vector from one point to another.</summary>
        public Vector2d(Point2d from, Point2d to)
            : this(to.X - from.X, to.Y - from.Y)
        {
        }

        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>The angle of the vector with the X axis, in radians, counter-clockwise (-pi to pi).</summary>
        public double Angle() => System.Math.Atan2(Y, X);

        /// <summary>The point moved by the vector.</summary>
        public static Point2d operator +(Vector2d vector, Point2d point) => new Point2d(point.X + vector.X, point.Y + vector.Y);

        /// <summary>The point moved by the vector.</summary>
        public static Point2d operator +(Point2d point, Vector2d vector) => vector + point;
    }
}
