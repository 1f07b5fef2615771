using System;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Sections a serialized raster tile holds (its flags byte).</summary>
    [Flags]
    public enum TileStreamContent
    {
        None = 0,
        Alpha = 1,
        Rgb = 2
    }
}
