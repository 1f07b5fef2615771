// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Point: a point geometry.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Geometries
{
    public class Point : GeometryBase
    {
        private Point2d _position;

        public Point(string srsId) : base(srsId)
        {
        }

        public Point2d Position
        {
            get => _position;
            set
            {
                _position = value;
                Geometry = new NetTopologySuite.Geometries.Point(value.X, value.Y);
            }
        }
    }
}
