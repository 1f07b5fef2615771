// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Square: the square drawn from one of its sides,
// A to B; the square lies on the right of A->B (below a side drawn left to right).
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Geometries
{
    public class Square : Polygon
    {
        private Point2d _pointA;
        private Point2d _pointB;

        /// <summary>An empty square, in no system (the engine's coordinates).</summary>
        public Square() : this(null)
        {
        }

        public Square(string srsId) : base(srsId)
        {
        }

        public Point2d PointA
        {
            get => _pointA;
            set { _pointA = value; Build(); }
        }

        public Point2d PointB
        {
            get => _pointB;
            set { _pointB = value; Build(); }
        }

        private void Build()
        {
            double dx = _pointB.X - _pointA.X;
            double dy = _pointB.Y - _pointA.Y;
            if (dx == 0 && dy == 0)
            {
                Geometry = NetTopologySuite.Geometries.Polygon.Empty;
                return;
            }
            // The side turned a quarter clockwise: from B to C and from A to D.
            var pointC = new Point2d(_pointB.X + dy, _pointB.Y - dx);
            var pointD = new Point2d(_pointA.X + dy, _pointA.Y - dx);
            var factory = new NetTopologySuite.Geometries.GeometryFactory();
            Geometry = factory.CreatePolygon(new[]
            {
                new NetTopologySuite.Geometries.Coordinate(_pointA.X, _pointA.Y),
                new NetTopologySuite.Geometries.Coordinate(_pointB.X, _pointB.Y),
                new NetTopologySuite.Geometries.Coordinate(pointC.X, pointC.Y),
                new NetTopologySuite.Geometries.Coordinate(pointD.X, pointD.Y),
                new NetTopologySuite.Geometries.Coordinate(_pointA.X, _pointA.Y)
            });
        }
    }
}
