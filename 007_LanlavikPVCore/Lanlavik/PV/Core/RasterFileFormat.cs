namespace Lanlavik.PV.Core
{
    /// <summary>Formats of the raster images imported into the map (PV.RasterSettings.RasterExtension; the numbers are chosen).</summary>
    public enum RasterFileFormat
    {
        None = 0,
        Tif = 1,
        Ecw = 2,
        Jp2 = 3,
        Wms = 4,
        Ua = 5
    }
}
