// Stand-in for the maker's framework interface Lanlavik.IC.Projections.ICoordinateTransformation: moves points from one
// spatial reference system to another.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Projections
{
    public interface ICoordinateTransformation
    {
        Point2d Forward(Point2d point);
    }
}
