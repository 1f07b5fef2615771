// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.NearVerticesInserter: inserts in the
// edges of geometries the points given (the vertices of other geometries) that lie within the tolerance of an edge and
// are not already one of its ends, so that neighbouring geometries share their vertices. The geometries are changed in
// place.
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class NearVerticesInserter
    {
        private readonly List<Coordinate> _points = new List<Coordinate>();
        private STRtree<Coordinate> _index;

        /// <summary>The distance to an edge within which a point is inserted in it, in the units of the geometries.</summary>
        public double Tolerance { get; set; }

        /// <summary>Forgets the points given so far.</summary>
        public void Reset()
        {
            _points.Clear();
            _index = null;
        }

        /// <summary>Gives the vertices of the geometry as points to insert.</summary>
        public void AddPoints(GeometryBase geometry) => AddPoints(geometry.Yield());

        public void AddPoints(IEnumerable<GeometryBase> geometries)
        {
            foreach (GeometryBase geometry in geometries.Where(item => item?.Geometry != null))
                _points.AddRange(geometry.Geometry.Coordinates.Select(c => c.Copy()));
            _index = null;
        }

        /// <summary>Indexes the points given, before the insertions.</summary>
        public void Prepare()
        {
            _index = new STRtree<Coordinate>();
            foreach (Coordinate point in _points)
                _index.Insert(new Envelope(point), point);
            if (_points.Count != 0)
                _index.Build();
        }

        public void InsertOn(GeometryBase geometry) => InsertOn(geometry.Yield());

        public void InsertOn(IEnumerable<GeometryBase> geometries)
        {
            if (_index == null)
                Prepare();
            foreach (GeometryBase geometry in geometries.Where(item => item?.Geometry != null && !item.Geometry.IsEmpty))
                geometry.Geometry = RingRewriter.Rewrite(geometry.Geometry, Insert);
        }

        private Coordinate[] Insert(Coordinate[] coordinates, bool isRing)
        {
            var result = new List<Coordinate>();
            for (int i = 0; i < coordinates.Length - 1; i++)
            {
                Coordinate start = coordinates[i], end = coordinates[i + 1];
                result.Add(start);
                var segment = new LineSegment(start, end);
                var envelope = new Envelope(start, end);
                envelope.ExpandBy(Tolerance);
                IEnumerable<Coordinate> near = _points.Count == 0 ? Enumerable.Empty<Coordinate>() : _index.Query(envelope)
                    .Where(point => point.Distance(start) > Tolerance && point.Distance(end) > Tolerance && segment.Distance(point) <= Tolerance)
                    .Distinct()
                    .OrderBy(point => segment.ProjectionFactor(point));
                foreach (Coordinate point in near)
                {
                    double factor = segment.ProjectionFactor(point);
                    if (factor > 0d && factor < 1d)
                        result.Add(point.Copy());
                }
            }
            if (coordinates.Length > 0)
                result.Add(coordinates[coordinates.Length - 1]);
            return result.ToArray();
        }
    }
}
