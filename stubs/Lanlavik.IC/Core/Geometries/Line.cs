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
        private readonly List<Point2d> _points;

        /// <summary>An empty line, in no system (the engine's coordinates); its points are added to Points.</summary>
        public Line() : this(LineString.Empty, null)
        {
        }

        public Line(LineString lineString, string srsId) : base(lineString, srsId)
        {
            _points = lineString.Coordinates.Select(c => new Point2d(c.X, c.Y)).ToList();
            Points = new PointCollection(this);
        }

        /// <summary>The line through those points, in order.</summary>
        public Line(IEnumerable<Point2d> points, string srsId)
            : this(new GeometryFactory().CreateLineString(points.Select(p => new Coordinate(p.X, p.Y)).ToArray()), srsId)
        {
        }

        /// <summary>The points of the line, in order; the line follows what is added to or taken out of them.</summary>
        public PointCollection Points { get; }

        /// <summary>The points of a line: changing them draws the line again through them (empty below two points).</summary>
        public class PointCollection : System.Collections.ObjectModel.Collection<Point2d>
        {
            private readonly Line _owner;

            internal PointCollection(Line owner) : base(owner._points)
            {
                _owner = owner;
            }

            protected override void InsertItem(int index, Point2d item)
            {
                base.InsertItem(index, item);
                Build();
            }

            protected override void SetItem(int index, Point2d item)
            {
                base.SetItem(index, item);
                Build();
            }

            protected override void RemoveItem(int index)
            {
                base.RemoveItem(index);
                Build();
            }

            protected override void ClearItems()
            {
                base.ClearItems();
                Build();
            }

            private void Build()
            {
                _owner.Geometry = Count < 2
                    ? LineString.Empty
                    : new GeometryFactory().CreateLineString(this.Select(p => new Coordinate(p.X, p.Y)).ToArray());
            }
        }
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
