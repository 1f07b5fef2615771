using System;

namespace Lanlavik.PV.Common.Import.Raster
{
    /// <summary>The raster import parameters of the domain (the parameter row its raster settings hang on).</summary>
    public class ImportRasterParameter
    {
        public Guid Id { get; set; }
    }
}
