// Stand-in for the maker's framework struct Lanlavik.IC.Common.Point2d: a point of the plane.
namespace Lanlavik.IC.Common
{
    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public static bool operator ==(Point2d left, Point2d right) => left.X == right.X && left.Y == right.Y;

        public static bool operator !=(Point2d left, Point2d right) => !(left == right);

        public override bool Equals(object obj) => obj is Point2d other && this == other;

        public override int GetHashCode() => System.HashCode.Combine(X, Y);
    }
}
