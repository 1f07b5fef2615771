using System;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>Load of one tile of an intra-plot raster, by its quad key.</summary>
    public class LoadIntraPlotRasterTileParameters
    {
        public Guid IntraPlotRasterId { get; set; }

        public string QuadKey { get; set; }
    }
}
