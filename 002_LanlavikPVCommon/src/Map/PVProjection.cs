using Lanlavik.Data;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// The spatial reference systems the product stores its map objects, labels and map settings in: the number is the
    /// id stored in the SrsId columns and the map domain settings (PV_System.SpatialReferenceSystem.Id), the data value
    /// the system's code the transformations know. The ids are the EPSG numbers of the systems.
    /// </summary>
    public enum PVProjection
    {
        /// <summary>RGF93 / Lambert-93.</summary>
        [EnumValueDescription("PVProjection.Lambert93", "EPSG:2154")]
        Lambert93 = 2154,

        /// <summary>WGS 84 longitude/latitude.</summary>
        [EnumValueDescription("PVProjection.WGS84", "EPSG:4326")]
        WGS84 = 4326,

        /// <summary>WGS 84 / spherical (web) Mercator.</summary>
        [EnumValueDescription("PVProjection.WebMercator", "EPSG:3857")]
        WebMercator = 3857,
    }
}
