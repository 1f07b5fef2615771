// Stand-in for the maker's framework interface Lanlavik.IC.Core.Geometries.IGeometryVisitor: an operation run on a geometry.
namespace Lanlavik.IC.Core.Geometries
{
    public interface IGeometryVisitor
    {
        void Visit(GeometryBase geometry);
    }
}
