// Stand-in for the maker's framework struct Lanlavik.IC.Common.Rectangle2d: an axis-aligned rectangle (x, y, width, height).
namespace Lanlavik.IC.Common
{
    public struct Rectangle2d
    {
        public Rectangle2d(double x, double y, double width, double height)
        {
            Left = x;
            Bottom = y;
            Right = x + width;
            Top = y + height;
        }

        public double Left { get; set; }

        public double Bottom { get; set; }

        public double Right { get; set; }

        public double Top { get; set; }

        public double Width => Right - Left;

        public double Height => Top - Bottom;
    }
}
