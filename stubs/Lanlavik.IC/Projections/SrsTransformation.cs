// Stand-in for the maker's framework class Lanlavik.IC.Projections.SrsTransformation: a transformation from a spatial
// reference system, with the area (in degrees) that system is defined over.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Projections
{
    public class SrsTransformation : ICoordinateTransformation
    {
        private readonly ICoordinateTransformation _transformation;

        public SrsTransformation(ICoordinateTransformation transformation, Rectangle2d areaOfUse)
        {
            _transformation = transformation;
            AreaOfUse = areaOfUse;
        }

        /// <summary>Where the source system is defined, in WGS 84 longitude/latitude.</summary>
        public Rectangle2d AreaOfUse { get; }

        public Point2d Forward(Point2d point) => _transformation.Forward(point);
    }
}
