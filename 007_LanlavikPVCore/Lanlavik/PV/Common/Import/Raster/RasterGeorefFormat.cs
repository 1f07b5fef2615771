namespace Lanlavik.PV.Common.Import.Raster
{
    /// <summary>
    /// Where the georeferencing of an imported image is read: computed from the image itself, or read from the file laid
    /// beside it (GeoConcept .grf, MapInfo .tab, the IGN Scan 25's .tfw, a world file .wld); None: not chosen yet.
    /// </summary>
    public enum RasterGeorefFormat
    {
        None = 0,
        AutoComputed = 1,
        GeoConcept = 2,
        MapInfo = 3,
        Scan25 = 4,
        World = 5
    }
}
