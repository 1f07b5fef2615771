// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Point: a point geometry.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Geometries
{
    public class Point : CollectionableGeometryBase
    {
        private Point2d _position;

        /// <summary>A point in no system (the engine's coordinates), placed by its Position.</summary>
        public Point() : this((string)null)
        {
        }

        public Point(string srsId) : base(srsId)
        {
        }

        /// <summary>The point of that geometry.</summary>
        public Point(NetTopologySuite.Geometries.Point point, string srsId) : base(point, srsId)
        {
            _position = point.IsEmpty ? default : new Point2d(point.X, point.Y);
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
