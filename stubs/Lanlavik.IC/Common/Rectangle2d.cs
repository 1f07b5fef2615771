// Stand-in for the maker's framework class Lanlavik.IC.Common.Rectangle2d: a bounding rectangle of the plane (a value type: the code takes Rectangle2d? for an optional box).
namespace Lanlavik.IC.Common
{
    public struct Rectangle2d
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

        /// <summary>The length of the rectangle's outline (0 for an empty one or a point).</summary>
        public double Perimeter() => 2 * (Width + Height);

        public Point2d TopLeft => new Point2d(Left, Top);

        /// <summary>The centre of the rectangle.</summary>
        public Point2d Center() => new Point2d((Left + Right) / 2, (Bottom + Top) / 2);

        public Point2d BottomRight => new Point2d(Right, Bottom);

        /// <summary>The corners, from the bottom left, counter-clockwise.</summary>
        public System.Collections.Generic.List<Point2d> GetPoints() => new System.Collections.Generic.List<Point2d>
        {
            new Point2d(Left, Bottom), new Point2d(Right, Bottom), new Point2d(Right, Top), new Point2d(Left, Top)
        };

        /// <summary>True when the two rectangles share at least a point (edges touching count).</summary>
        public bool IsIntersecting(Rectangle2d other)
        {
            return Left <= other.Right && other.Left <= Right && Bottom <= other.Top && other.Bottom <= Top;
        }

        /// <summary>The smallest rectangle holding all the rectangles (an empty rectangle when there are none).</summary>
        public static Rectangle2d Union(System.Collections.Generic.IEnumerable<Rectangle2d> rectangles)
        {
            bool any = false;
            var result = new Rectangle2d();
            foreach (var rectangle in rectangles)
            {
                if (!any)
                {
                    result = rectangle;
                    any = true;
                    continue;
                }
                result.Left = System.Math.Min(result.Left, rectangle.Left);
                result.Right = System.Math.Max(result.Right, rectangle.Right);
                result.Bottom = System.Math.Min(result.Bottom, rectangle.Bottom);
                result.Top = System.Math.Max(result.Top, rectangle.Top);
            }
            return result;
        }

        public static bool operator ==(Rectangle2d left, Rectangle2d right)
        {
            return left.Left == right.Left && left.Right == right.Right && left.Bottom == right.Bottom && left.Top == right.Top;
        }

        public static bool operator !=(Rectangle2d left, Rectangle2d right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Rectangle2d other && this == other;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Left, Right, Bottom, Top);
        }
    }
}
