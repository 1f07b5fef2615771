// Stand-in for the maker's framework classes Lanlavik.IC.Core.Geometries.Circle, Ellipse, CircleArc, CircularSector,
// CircularSegment, Rectangle and Text: the drawn shapes of the map, each held as the geometry that draws it (a circle
// as a polygon of many sides, an arc as a line...).
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Geometries
{
    /// <summary>The points of an arc of an ellipse of that centre and radii, from one angle to the other (radians, counter-clockwise).</summary>
    internal static class ArcPoints
    {
        internal const int SegmentsPerTurn = 64;

        internal static List<Coordinate> Get(Point2d centre, double radiusX, double radiusY, double start, double end)
        {
            int segments = Math.Max(2, (int)Math.Ceiling(SegmentsPerTurn * Math.Abs(end - start) / (2 * Math.PI)));
            var points = new List<Coordinate>();
            for (int i = 0; i <= segments; i++)
            {
                double angle = start + (end - start) * i / segments;
                points.Add(new Coordinate(centre.X + radiusX * Math.Cos(angle), centre.Y + radiusY * Math.Sin(angle)));
            }
            return points;
        }

        internal static NetTopologySuite.Geometries.Polygon Ring(List<Coordinate> points)
        {
            if (!points[0].Equals2D(points[points.Count - 1]))
                points.Add(points[0].Copy());
            return new GeometryFactory().CreatePolygon(points.ToArray());
        }
    }

    public class Ellipse : CollectionableGeometryBase
    {
        public Ellipse(Point2d centre, double radiusX, double radiusY, string srsId)
            : base(ArcPoints.Ring(ArcPoints.Get(centre, radiusX, radiusY, 0, 2 * Math.PI)), srsId)
        {
            Centre = centre;
            RadiusX = radiusX;
            RadiusY = radiusY;
        }

        public Point2d Centre { get; }

        public double RadiusX { get; }

        public double RadiusY { get; }
    }

    public class Circle : Ellipse
    {
        public Circle(Point2d centre, double radius, string srsId) : base(centre, radius, radius, srsId)
        {
        }

        public double Radius => RadiusX;
    }

    /// <summary>An arc of a circle, from one angle to the other (radians, counter-clockwise).</summary>
    public class CircleArc : CollectionableGeometryBase
    {
        public CircleArc(Point2d centre, double radius, double startAngle, double endAngle, string srsId)
            : base(new GeometryFactory().CreateLineString(ArcPoints.Get(centre, radius, radius, startAngle, endAngle).ToArray()), srsId)
        {
            Centre = centre;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public Point2d Centre { get; }

        public double Radius { get; }

        public double StartAngle { get; }

        public double EndAngle { get; }
    }

    /// <summary>The part of a disc between two radii (a slice).</summary>
    public class CircularSector : CollectionableGeometryBase
    {
        public CircularSector(Point2d centre, double radius, double startAngle, double endAngle, string srsId)
            : base(ArcPoints.Ring(new[] { new Coordinate(centre.X, centre.Y) }.Concat(ArcPoints.Get(centre, radius, radius, startAngle, endAngle)).ToList()), srsId)
        {
            Centre = centre;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public Point2d Centre { get; }

        public double Radius { get; }

        public double StartAngle { get; }

        public double EndAngle { get; }
    }

    /// <summary>The part of a disc between an arc and its chord.</summary>
    public class CircularSegment : CollectionableGeometryBase
    {
        public CircularSegment(Point2d centre, double radius, double startAngle, double endAngle, string srsId)
            : base(ArcPoints.Ring(ArcPoints.Get(centre, radius, radius, startAngle, endAngle)), srsId)
        {
            Centre = centre;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public Point2d Centre { get; }

        public double Radius { get; }

        public double StartAngle { get; }

        public double EndAngle { get; }
    }

    /// <summary>A rectangle with its sides along the axes.</summary>
    public class Rectangle : Polygon
    {
        public Rectangle(Rectangle2d rect, string srsId)
            : base((NetTopologySuite.Geometries.Polygon)new GeometryFactory().ToGeometry(new Envelope(rect.Left, rect.Right, rect.Bottom, rect.Top)), srsId)
        {
            Rect = rect;
        }

        public Rectangle2d Rect { get; }
    }

    /// <summary>A text laid on the map at a point.</summary>
    public class Text : CollectionableGeometryBase
    {
        public Text(Point2d position, string value, string srsId)
            : base(new NetTopologySuite.Geometries.Point(position.X, position.Y), srsId)
        {
            Position = position;
            Value = value;
        }

        public Point2d Position { get; }

        public string Value { get; }
    }
}
