// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Polygon: a surface with one outer ring and its holes.
namespace Lanlavik.IC.Core.Geometries
{
    public class Polygon : Surface
    {
        /// <summary>An empty polygon in that system.</summary>
        public Polygon(string srsId) : base(NetTopologySuite.Geometries.Polygon.Empty, srsId)
        {
            Points = new PointCollection(this);
        }

        /// <summary>The holes of the polygon, each ring's points without the point that closes it (none for an empty polygon).</summary>
        public System.Collections.Generic.List<System.Collections.Generic.List<Lanlavik.IC.Common.Point2d>> Holes
        {
            get
            {
                var holes = new System.Collections.Generic.List<System.Collections.Generic.List<Lanlavik.IC.Common.Point2d>>();
                if (Geometry is NetTopologySuite.Geometries.Polygon polygon)
                {
                    foreach (NetTopologySuite.Geometries.LinearRing hole in polygon.Holes)
                    {
                        var points = new System.Collections.Generic.List<Lanlavik.IC.Common.Point2d>();
                        for (int i = 0; i < hole.Coordinates.Length - 1; i++)
                            points.Add(new Lanlavik.IC.Common.Point2d(hole.Coordinates[i].X, hole.Coordinates[i].Y));
                        holes.Add(points);
                    }
                }
                return holes;
            }
        }

        /// <summary>The points of the outer ring (the ring closes by itself); changing them makes the polygon anew, without holes.</summary>
        public PointCollection Points { get; }

        public class PointCollection : System.Collections.Generic.IEnumerable<Lanlavik.IC.Common.Point2d>
        {
            private readonly Polygon _owner;
            private readonly System.Collections.Generic.List<Lanlavik.IC.Common.Point2d> _points = new System.Collections.Generic.List<Lanlavik.IC.Common.Point2d>();

            internal PointCollection(Polygon owner)
            {
                _owner = owner;
            }

            public int Count => _points.Count;

            public Lanlavik.IC.Common.Point2d this[int index] => _points[index];

            public void Add(Lanlavik.IC.Common.Point2d point) => AddRange(new[] { point });

            /// <summary>Adds the first <paramref name="count"/> points of the sequence.</summary>
            public void Add(System.Collections.Generic.IEnumerable<Lanlavik.IC.Common.Point2d> points, int count) => AddRange(System.Linq.Enumerable.Take(points, count));

            public void AddRange(System.Collections.Generic.IEnumerable<Lanlavik.IC.Common.Point2d> points)
            {
                _points.AddRange(points);
                if (_points.Count < 3)
                    return;
                var coordinates = new System.Collections.Generic.List<NetTopologySuite.Geometries.Coordinate>();
                foreach (Lanlavik.IC.Common.Point2d point in _points)
                    coordinates.Add(new NetTopologySuite.Geometries.Coordinate(point.X, point.Y));
                coordinates.Add(coordinates[0].Copy());
                _owner.Geometry = new NetTopologySuite.Geometries.GeometryFactory().CreatePolygon(coordinates.ToArray());
            }

            public System.Collections.Generic.IEnumerator<Lanlavik.IC.Common.Point2d> GetEnumerator() => _points.GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public Polygon(NetTopologySuite.Geometries.Polygon polygon, string srsId) : base(polygon, srsId)
        {
            Points = new PointCollection(this);
        }
    }
}
