using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>Kind of the map objects of a business kind (PV.ObjectBusinessKind.MapObjectKindId), which holds the
    /// business kind's geometry type as a number.</summary>
    public enum EnumMapObjectKind
    {
        /// <summary>A raster image, stored as tiles.</summary>
        ObjectRaster = GeometryType.Raster
    }
}
