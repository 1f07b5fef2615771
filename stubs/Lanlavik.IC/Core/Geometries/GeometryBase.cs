// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.GeometryBase: a geometry in a spatial reference
// system (SRS id such as "EPSG:2154"), handed on to a NetTopologySuite geometry.
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Geometries
{
    public class GeometryBase
    {
        public GeometryBase(Geometry geometry, string srsId)
        {
            Geometry = geometry;
            SrsId = srsId;
        }

        /// <summary>The shape and its coordinates, in <see cref="SrsId"/>.</summary>
        public Geometry Geometry { get; }

        /// <summary>The spatial reference system of the coordinates; null when not known.</summary>
        public string SrsId { get; }
    }
}
