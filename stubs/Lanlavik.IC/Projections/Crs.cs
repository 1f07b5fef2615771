// Stand-in for the maker's framework class Lanlavik.IC.Projections.Crs: a spatial reference system known by its
// code, and the area it is defined over. Of the systems known here, WGS 84 (EPSG:4326) is the one in longitude/latitude.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Projections
{
    public sealed class Crs
    {
        internal Crs(string srsId)
        {
            SrsId = srsId;
        }

        /// <summary>The system's code (upper case).</summary>
        public string SrsId { get; }

        /// <summary>True for a geographic system, whose coordinates are longitudes and latitudes.</summary>
        public bool IsLatLon() => SrsId == "EPSG:4326";

        /// <summary>Where the system is defined, in WGS 84 longitude/latitude (the whole world for a system not known here).</summary>
        public Rectangle2d AreaOfUse => SrsId switch
        {
            "EPSG:2154" => new Rectangle2d { Left = -9.86, Right = 10.38, Bottom = 41.15, Top = 51.56 },
            "EPSG:3857" => new Rectangle2d { Left = -180, Right = 180, Bottom = -85.06, Top = 85.06 },
            _ => new Rectangle2d { Left = -180, Right = 180, Bottom = -90, Top = 90 }
        };
    }
}
