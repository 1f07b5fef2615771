// Stand-in for the maker's framework class Lanlavik.IC.Core.Bounding: the bounding box of a geometry of a sheet.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core
{
    public class Bounding
    {
        public Bounding(Rectangle2d rect)
        {
            Rect = rect;
        }

        public Rectangle2d Rect { get; }

        /// <summary>True for the box of an empty geometry (a point's box is not empty).</summary>
        public bool Empty { get; init; }

        public double Left => Rect.Left;

        public double Right => Rect.Right;

        public double Bottom => Rect.Bottom;

        public double Top => Rect.Top;
    }
}
