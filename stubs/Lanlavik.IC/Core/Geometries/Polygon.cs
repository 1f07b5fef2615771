// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Polygon: a surface with one outer ring and its holes.
namespace Lanlavik.IC.Core.Geometries
{
    public class Polygon : GeometryBase
    {
        /// <summary>An empty polygon in that system.</summary>
        public Polygon(string srsId) : base(NetTopologySuite.Geometries.Polygon.Empty, srsId)
        {
        }

        public Polygon(NetTopologySuite.Geometries.Polygon polygon, string srsId) : base(polygon, srsId)
        {
        }
    }
}
