using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Import.Raster
{
    /// <summary>
    /// The raster import parameters of the domain (the parameter row its raster settings hang on), with those settings,
    /// read and saved at the parameter's level.
    /// </summary>
    public class ImportRasterParameter
    {
        public Guid Id { get; set; }

        public RasterSettings RasterSettings { get; set; }
    }
}
