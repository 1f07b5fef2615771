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
    }
}
