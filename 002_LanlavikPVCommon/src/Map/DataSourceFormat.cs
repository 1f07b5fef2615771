namespace Lanlavik.PV.Common.Map
{
    /// <summary>Format of a sheet data source (stored as DataSourceFormatId); 0 is left for no format.</summary>
    public enum DataSourceFormat
    {
        /// <summary>No format.</summary>
        _Undefined = 0,
        None = _Undefined,

        /// <summary>Web Map Service: images of named layers.</summary>
        Wms = 1,
        /// <summary>Web Map Tile Service: tiles of one layer.</summary>
        Wmts,
        /// <summary>Web Feature Service: the features of one feature type.</summary>
        Wfs,

        // Files a sheet is read from; numbers chosen.
        Jpg = 4,
        Png = 5,
        Shp = 6,
        CSV = 7,
        FileGeoDataBase = 8,
        Geobases = 9,
        Secondary = 10,
        Shapefile = 11,
        WMS = 12
    }
}
