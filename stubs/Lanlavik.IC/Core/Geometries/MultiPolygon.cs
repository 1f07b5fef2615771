// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.MultiPolygon: several surfaces taken as one geometry.
namespace Lanlavik.IC.Core.Geometries
{
    public class MultiPolygon : Surface
    {
        public MultiPolygon(NetTopologySuite.Geometries.MultiPolygon multiPolygon, string srsId) : base(multiPolygon, srsId)
        {
        }

        /// <summary>An empty multi-polygon in that system.</summary>
        public MultiPolygon(string srsId) : this(NetTopologySuite.Geometries.MultiPolygon.Empty, srsId)
        {
        }
    }
}
