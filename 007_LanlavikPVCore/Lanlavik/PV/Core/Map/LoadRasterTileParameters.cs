using System;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>Load of one tile of a raster map object, by its quad key.</summary>
    public class LoadRasterTileParameters
    {
        public Guid MapObjectId { get; set; }

        public string QuadKey { get; set; }
    }
}
