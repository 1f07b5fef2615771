// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.VerticesCounter: counts the vertices of
// geometries (the modification tool tells how many a simplification removed).
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public static class VerticesCounter
    {
        /// <summary>The number of vertices of the geometries (none for a missing one).</summary>
        public static int Run(IEnumerable<GeometryBase> geometries)
        {
            return geometries == null ? 0 : geometries.Sum(item => item?.Geometry?.NumPoints ?? 0);
        }
    }
}
