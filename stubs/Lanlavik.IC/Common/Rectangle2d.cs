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

        /// <summary>The left edge (the corner's abscissa, as the constructor takes it).</summary>
        public double X => Left;

        /// <summary>The bottom edge (the corner's ordinate, as the constructor takes it).</summary>
        public double Y => Bottom;

        /// <summary>The smallest rectangle holding the points (an empty rectangle for none).</summary>
        public static Rectangle2d GetBounding(System.Collections.Generic.IEnumerable<Point2d> points)
        {
            bool any = false;
            double left = 0, right = 0, bottom = 0, top = 0;
            foreach (Point2d point in points)
            {
                if (!any)
                {
                    left = right = point.X;
                    bottom = top = point.Y;
                    any = true;
                    continue;
                }
                left = System.Math.Min(left, point.X);
                right = System.Math.Max(right, point.X);
                bottom = System.Math.Min(bottom, point.Y);
                top = System.Math.Max(top, point.Y);
            }
            return new Rectangle2d { Left = left, Right = right, Bottom = bottom, Top = top };
        }

        /// <summary>Whether the rectangle is a real one: finite sides, its right past its left and its top over its bottom.</summary>
        public bool IsValid => !double.IsNaN(Left) && !double.IsNaN(Right) && !double.IsNaN(Bottom) && !double.IsNaN(Top)
            && !double.IsInfinity(Left) && !double.IsInfinity(Right) && !double.IsInfinity(Bottom) && !double.IsInfinity(Top)
            && Right > Left && Top > Bottom;

        public double Width => Right - Left;

        public double Height => Top - Bottom;

        /// <summary>The length of the rectangle's outline (0 for an empty one or a point).</summary>
        public double Perimeter() => 2 * (Width + Height);

        public Point2d TopLeft => new Point2d(Left, Top);

        public Point2d TopRight => new Point2d(Right, Top);

        public Point2d BottomLeft => new Point2d(Left, Bottom);

        /// <summary>The area of the rectangle (0 for an empty one).</summary>
        public double Area() => Width * Height;

        /// <summary>The rectangle widened by that distance on each side (narrowed when it is negative).</summary>
        public Rectangle2d Inflate(double distance) => new Rectangle2d { Left = Left - distance, Right = Right + distance, Bottom = Bottom - distance, Top = Top + distance };

        /// <summary>The centre of the rectangle.</summary>
        public Point2d Center() => new Point2d((Left + Right) / 2, (Bottom + Top) / 2);

        public Point2d BottomRight => new Point2d(Right, Bottom);

        /// <summary>The corners, from the bottom left, counter-clockwise.</summary>
        public System.Collections.Generic.List<Point2d> GetPoints() => new System.Collections.Generic.List<Point2d>
        {
            new Point2d(Left, Bottom), new Point2d(Right, Bottom), new Point2d(Right, Top), new Point2d(Left, Top)
        };

        /// <summary>True when the point lies in the rectangle (its edges included).</summary>
        public bool IsInside(Point2d point) => point.X >= Left && point.X <= Right && point.Y >= Bottom && point.Y <= Top;

        /// <summary>True when the two rectangles share at least a point (edges touching count).</summary>
        public bool IsIntersecting(Rectangle2d other)
        {
            return Left <= other.Right && other.Left <= Right && Bottom <= other.Top && other.Bottom <= Top;
        }

        /// <summary>The smallest rectangle holding this one and the other.</summary>
        public Rectangle2d Union(Rectangle2d other) => Union(new[] { this, other });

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
