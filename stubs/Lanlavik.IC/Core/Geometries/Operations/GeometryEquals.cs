// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.GeometryEquals: compares two map
// geometries, vertex by vertex (Strict) or as point sets (Equivalent), handed on to NetTopologySuite.
namespace Lanlavik.IC.Core.Geometries.Operations
{
    public static class GeometryEquals
    {
        /// <summary>True when both geometries have the same kind and the same vertices in the same order (two missing ones are equal).</summary>
        public static bool Strict(GeometryBase geometry1, GeometryBase geometry2)
        {
            if (geometry1?.Geometry == null || geometry2?.Geometry == null)
            {
                return geometry1?.Geometry == null && geometry2?.Geometry == null;
            }
            return geometry1.Geometry.EqualsExact(geometry2.Geometry);
        }

        /// <summary>True when both geometries cover the same points, whatever their vertices (two missing ones are equal).</summary>
        public static bool Equivalent(GeometryBase geometry1, GeometryBase geometry2)
        {
            if (geometry1?.Geometry == null || geometry2?.Geometry == null)
            {
                return geometry1?.Geometry == null && geometry2?.Geometry == null;
            }
            return geometry1.Geometry.EqualsTopologically(geometry2.Geometry);
        }
    }
}
