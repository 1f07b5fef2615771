// Stand-in for the maker's framework class Lanlavik.IC.Core.LabelPosition: where the label of a geometry is drawn, its
// anchor point and its base point.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core
{
    public class LabelPosition
    {
        public LabelPosition(Point2d anchor, Point2d @base)
        {
            Anchor = anchor;
            Base = @base;
        }

        public Point2d Anchor { get; }

        public Point2d Base { get; }
    }
}
