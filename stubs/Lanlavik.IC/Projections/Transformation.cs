// Stand-in for the maker's framework class Lanlavik.IC.Projections.Transformation: the transformation the cache gives
// for a pair of spatial reference systems.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Projections
{
    public sealed class Transformation : TransformationBase
    {
        private readonly ICoordinateTransformation _transformation;

        internal Transformation(ICoordinateTransformation transformation)
        {
            _transformation = transformation;
        }

        public override Point2d Forward(Point2d point) => _transformation.Forward(point);
    }
}
