// Stand-in for the maker's framework class Lanlavik.IC.Common.Rectangle2d: a bounding rectangle of the plane.
namespace Lanlavik.IC.Common
{
    public class Rectangle2d
    {
        public Rectangle2d() { }

        /// <summary>The rectangle of corner (x, y) and of that width and height.</summary>
        public Rectangle2d(double x, double y, double width, double height)
        {
            Left = x;
            Bottom = y;
            Right = x + width;
            Top = y + height;
        }

        public double Left { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }

        public double Top { get; set; }

        public double Width => Right - Left;

        public double Height => Top - Bottom;
    }
}
