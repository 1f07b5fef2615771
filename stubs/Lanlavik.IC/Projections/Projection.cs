// Stand-in for the maker's framework class Lanlavik.IC.Projections.Projection: a spatial reference system known by its
// code. Of the systems known here, WGS 84 (EPSG:4326) is the one in longitude/latitude.
namespace Lanlavik.IC.Projections
{
    public sealed class Projection
    {
        internal Projection(string srsId)
        {
            SrsId = srsId;
        }

        /// <summary>The system's code (upper case).</summary>
        public string SrsId { get; }

        /// <summary>True for a geographic system, whose coordinates are longitudes and latitudes.</summary>
        public bool IsLatLon() => SrsId == "EPSG:4326";
    }
}
