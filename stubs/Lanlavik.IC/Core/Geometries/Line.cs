// Stand-in for the maker's framework classes Lanlavik.IC.Core.Geometries.Line and MultiLine: a line of the map (a
// polyline), and several lines taken as one geometry.
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Geometries
{
    public class Line : CollectionableGeometryBase
    {
        public Line(LineString lineString, string srsId) : base(lineString, srsId)
        {
        }

        /// <summary>The line through those points, in order.</summary>
        public Line(IEnumerable<Point2d> points, string srsId)
            : this(new GeometryFactory().CreateLineString(points.Select(p => new Coordinate(p.X, p.Y)).ToArray()), srsId)
        {
        }

        /// <summary>The points of the line, in order.</summary>
        public List<Point2d> Points => Geometry.Coordinates.Select(c => new Point2d(c.X, c.Y)).ToList();
    }

    public class MultiLine : GeometryBase
    {
        public MultiLine(MultiLineString multiLineString, string srsId) : base(multiLineString, srsId)
        {
        }

        /// <summary>An empty multi-line in that system.</summary>
        public MultiLine(string srsId) : this(MultiLineString.Empty, srsId)
        {
        }
    }
}
