namespace Lanlavik.PV.Common.Map
{
    /// <summary>Kinds of the data sources of the sheets (PV_System.SheetDataSource.DataSourceKindId; the ids are chosen).</summary>
    public enum DataSourceKind
    {
        Undefined = 0,
        None = Undefined,

        /// <summary>An image (raster) source.</summary>
        Image = 1,

        /// <summary>A source the user runs (the user's own WMS, WMTS or WFS).</summary>
        UserExecutable = 2,

        /// <summary>A raster outside the database.</summary>
        ExternalRaster = 3,

        /// <summary>A free source, open to every user.</summary>
        Free = 4,
        /// <summary>A file imported by the user (number chosen).</summary>
        File = 5
    }
}
