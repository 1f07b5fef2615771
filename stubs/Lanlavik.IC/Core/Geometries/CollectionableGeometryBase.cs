// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.CollectionableGeometryBase: a geometry that can be
// a member of a collection of geometries (a point, a line, a surface, a raster, a curve...).
namespace Lanlavik.IC.Core.Geometries
{
    public abstract class CollectionableGeometryBase : GeometryBase
    {
        protected CollectionableGeometryBase(string srsId) : base(srsId)
        {
        }

        protected CollectionableGeometryBase(NetTopologySuite.Geometries.Geometry geometry, string srsId) : base(geometry, srsId)
        {
        }
    }
}
