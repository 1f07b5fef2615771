// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.GeometryBase: a map geometry in a spatial
// reference system (SRS code such as "EPSG:2154"), handed on to NetTopologySuite.
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Lanlavik.IC.Core.Geometries
{
    public class GeometryBase
    {
        public GeometryBase(string srsId)
        {
            SrsId = srsId;
        }

        public GeometryBase(Geometry geometry, string srsId)
        {
            Geometry = geometry;
            SrsId = srsId;
        }

        /// <summary>The SRS code the coordinates are expressed in.</summary>
        public string SrsId { get; set; }

        /// <summary>The geometry itself.</summary>
        public Geometry Geometry { get; protected internal set; }

        /// <summary>The geometry read from its well-known binary form (a parallelogram when the shape is one).</summary>
        public static GeometryBase FromWKB(byte[] wkb, string srsId)
        {
            Geometry geometry = new WKBReader().Read(wkb);
            if (geometry is NetTopologySuite.Geometries.Polygon polygon)
            {
                return Parallelogram.IsParallelogram(polygon) ? new Parallelogram(polygon, srsId) : new Polygon(polygon, srsId);
            }
            if (geometry is NetTopologySuite.Geometries.MultiPolygon multiPolygon)
            {
                return new MultiPolygon(multiPolygon, srsId);
            }
            return new GeometryBase(geometry, srsId);
        }

        /// <summary>The geometry read from its well-known binary form, in no named system.</summary>
        public static GeometryBase FromWKB(byte[] wkb) => FromWKB(wkb, null);

        /// <summary>The kind of the geometry (None when there is none).</summary>
        public GeometryType GeometryType => Geometry switch
        {
            null => GeometryType.None,
            NetTopologySuite.Geometries.Point => GeometryType.Point,
            LineString => GeometryType.LineString,
            NetTopologySuite.Geometries.Polygon => GeometryType.Polygon,
            NetTopologySuite.Geometries.MultiPolygon => GeometryType.MultiPolygon,
            NetTopologySuite.Geometries.MultiPoint => GeometryType.MultiPoint,
            MultiLineString => GeometryType.MultiLine,
            _ => GeometryType.None
        };

        /// <summary>Applies the affine transformation to every coordinate of the geometry.</summary>
        public void Transform(Lanlavik.IC.Common.Matrix2Dd matrix)
        {
            if (Geometry == null)
                return;
            Geometry = Geometry.Copy();
            Geometry.Apply(new MatrixFilter(matrix));
            Geometry.GeometryChanged();
        }

        /// <summary>Reprojects every coordinate of the geometry into the system toSrsId, which it is then expressed in.</summary>
        public void Transform(string toSrsId, Lanlavik.IC.Projections.TransformationCache transformations)
        {
            if (Geometry != null)
            {
                Geometry = Geometry.Copy();
                Geometry.Apply(new TransformationFilter(transformations.Get(SrsId, toSrsId)));
                Geometry.GeometryChanged();
            }
            SrsId = toSrsId;
        }

        /// <summary>Reprojects the geometry into the system toSrsId through a cache of its own.</summary>
        public void Transform(string toSrsId)
        {
            using (var transformations = new Lanlavik.IC.Projections.TransformationCache())
            {
                Transform(toSrsId, transformations);
            }
        }

        private sealed class TransformationFilter : ICoordinateSequenceFilter
        {
            private readonly Lanlavik.IC.Projections.ICoordinateTransformation _transformation;

            public TransformationFilter(Lanlavik.IC.Projections.ICoordinateTransformation transformation)
            {
                _transformation = transformation;
            }

            public bool Done => false;

            public bool GeometryChanged => true;

            public void Filter(CoordinateSequence seq, int i)
            {
                Lanlavik.IC.Common.Point2d moved = _transformation.Forward(new Lanlavik.IC.Common.Point2d(seq.GetX(i), seq.GetY(i)));
                seq.SetX(i, moved.X);
                seq.SetY(i, moved.Y);
            }
        }

        private sealed class MatrixFilter : ICoordinateSequenceFilter
        {
            private readonly Lanlavik.IC.Common.Matrix2Dd _matrix;

            public MatrixFilter(Lanlavik.IC.Common.Matrix2Dd matrix)
            {
                _matrix = matrix;
            }

            public bool Done => false;

            public bool GeometryChanged => true;

            public void Filter(CoordinateSequence seq, int i)
            {
                Lanlavik.IC.Common.Point2d moved = _matrix.Transform(new Lanlavik.IC.Common.Point2d(seq.GetX(i), seq.GetY(i)));
                seq.SetX(i, moved.X);
                seq.SetY(i, moved.Y);
            }
        }

        /// <summary>The well-known binary form of the geometry.</summary>
        public byte[] ToWKB() => Geometry == null ? null : new WKBWriter().Write(Geometry);

        /// <summary>The well-known text of the geometry.</summary>
        public string ToWKT() => Geometry?.AsText();

        /// <summary>The area, in the units of the SRS.</summary>
        public double Area() => Geometry?.Area ?? 0d;

        /// <summary>The length (perimeter of a surface), in the units of the SRS.</summary>
        public double Length() => Geometry?.Length ?? 0d;

        public void Accept(IGeometryVisitor visitor) => visitor.Visit(this);

        /// <summary>The bounding box of the geometry.</summary>
        public Bounding Bounding
        {
            get
            {
                Envelope envelope = Geometry?.EnvelopeInternal ?? new Envelope();
                return new Bounding(envelope.IsNull
                    ? new Lanlavik.IC.Common.Rectangle2d()
                    : new Lanlavik.IC.Common.Rectangle2d { Left = envelope.MinX, Bottom = envelope.MinY, Right = envelope.MaxX, Top = envelope.MaxY })
                {
                    Empty = envelope.IsNull
                };
            }
        }

        /// <summary>Whether the two geometries share at least a point.</summary>
        public bool Intersects(GeometryBase other) => Geometry != null && other?.Geometry != null && Geometry.Intersects(other.Geometry);

        /// <summary>The points the two geometries share, in the SRS of this one (an empty geometry when they share none).</summary>
        public GeometryBase Intersection(GeometryBase other) => new GeometryBase(Geometry == null || other?.Geometry == null ? null : Geometry.Intersection(other.Geometry), SrsId);

        /// <summary>The points of either geometry, in the SRS of this one, as the map geometry of its kind.</summary>
        public GeometryBase Union(GeometryBase other)
        {
            if (other?.Geometry == null)
                return Clone();
            if (Geometry == null)
                return FromGeometry(other.Geometry.Copy(), SrsId);
            return FromGeometry(Geometry.Union(other.Geometry), SrsId);
        }

        /// <summary>True when the geometry is valid in the OGC sense (no self-intersection, closed rings...).</summary>
        public bool IsValid() => Geometry != null && Geometry.IsValid;

        /// <summary>The simple parts of the geometry (the polygons of a multi-polygon, the lines of a multi-line, the members
        /// of a collection); a simple geometry is its own part. Empty parts are left out.</summary>
        public virtual IEnumerable<CollectionableGeometryBase> AsCollectionables()
        {
            if (Geometry == null || Geometry.IsEmpty)
            {
                yield break;
            }
            if (this is CollectionableGeometryBase self && Geometry.NumGeometries == 1 && !(Geometry is GeometryCollection))
            {
                yield return self;
                yield break;
            }
            foreach (CollectionableGeometryBase part in Parts(Geometry, SrsId))
            {
                yield return part;
            }
        }

        private static IEnumerable<CollectionableGeometryBase> Parts(Geometry geometry, string srsId)
        {
            for (int i = 0; i < geometry.NumGeometries; i++)
            {
                Geometry part = geometry.GetGeometryN(i);
                if (part.IsEmpty)
                    continue;
                if (part is GeometryCollection collection)
                {
                    foreach (CollectionableGeometryBase inner in Parts(collection, srsId))
                        yield return inner;
                    continue;
                }
                yield return (CollectionableGeometryBase)FromGeometry(part, srsId);
            }
        }

        /// <summary>The map geometry of that kind holding the geometry: a polygon, multi-polygon, line, multi-line, point
        /// or collection (a bare geometry for the others).</summary>
        public static GeometryBase FromGeometry(Geometry geometry, string srsId) => geometry switch
        {
            NetTopologySuite.Geometries.Polygon polygon => new Polygon(polygon, srsId),
            NetTopologySuite.Geometries.MultiPolygon multiPolygon => new MultiPolygon(multiPolygon, srsId),
            LineString lineString => new Line(lineString, srsId),
            MultiLineString multiLineString => new MultiLine(multiLineString, srsId),
            NetTopologySuite.Geometries.Point point => new Point(point, srsId),
            GeometryCollection collection => new MultiGeometry(collection, srsId),
            _ => new GeometryBase(geometry, srsId)
        };

        /// <summary>Reverses the direction of the geometry's lines and rings, in place.</summary>
        public void Reverse()
        {
            Geometry = Geometry?.Reverse();
        }

        /// <summary>A deep copy: the same kind of geometry, with its own copy of the coordinates.</summary>
        public virtual GeometryBase Clone()
        {
            GeometryBase clone = (GeometryBase)MemberwiseClone();
            clone.Geometry = Geometry?.Copy();
            return clone;
        }
    }
}
