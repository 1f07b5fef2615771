// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.GeometryBaseVisitor: an operation run on a
// geometry with one method per kind of geometry, the most precise kind the geometry is; a kind not overridden does nothing.
namespace Lanlavik.IC.Core.Geometries
{
    public abstract class GeometryBaseVisitor : IGeometryVisitor
    {
        public void Visit(GeometryBase geometry)
        {
            switch (geometry)
            {
                case Circle circle: Circle(circle); break;
                case Ellipse ellipse: Ellipse(ellipse); break;
                case CircleArc circleArc: CircleArc(circleArc); break;
                case CircularSector circularSector: CircularSector(circularSector); break;
                case CircularSegment circularSegment: CircularSegment(circularSegment); break;
                case Square square: Square(square); break;
                case Parallelogram parallelogram: Parallelogram(parallelogram); break;
                case Rectangle rectangle: Rectangle(rectangle); break;
                case Polygon polygon: Polygon(polygon); break;
                case MultiPolygon multiPolygon: MultiPolygon(multiPolygon); break;
                case Line line: Line(line); break;
                case MultiLine multiLine: MultiLine(multiLine); break;
                case Point point: Point(point); break;
                case Raster raster: Raster(raster); break;
                case Text text: Text(text); break;
                case MultiGeometry multiGeometry: MultiGeometry(multiGeometry); break;
                case null: break;
                default: Visit(GeometryBase.FromGeometry(geometry.Geometry, geometry.SrsId) is var typed && typed.GetType() != typeof(GeometryBase) ? typed : null); break;
            }
        }

        public virtual void Circle(Circle c) { }
        public virtual void CircleArc(CircleArc c) { }
        public virtual void CircularSector(CircularSector c) { }
        public virtual void CircularSegment(CircularSegment c) { }
        public virtual void Ellipse(Ellipse e) { }
        public virtual void Line(Line l) { }
        public virtual void MultiGeometry(MultiGeometry m) { }
        public virtual void MultiLine(MultiLine m) { }
        public virtual void MultiPolygon(MultiPolygon m) { }
        public virtual void Parallelogram(Parallelogram p) { }
        public virtual void Point(Point p) { }
        public virtual void Polygon(Polygon p) { }
        public virtual void Raster(Raster r) { }
        public virtual void Rectangle(Rectangle r) { }
        public virtual void Square(Square s) { }
        public virtual void Text(Text t) { }
    }
}
