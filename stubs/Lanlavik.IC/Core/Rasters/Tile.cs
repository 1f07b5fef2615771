// Stand-in for the maker's framework class Lanlavik.IC.Core.Rasters.Tile: a raster tile, its colour and transparency bytes.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Rasters
{
    public class Tile
    {
        public Tile(TileIndex index, byte[] rgb, byte[] alpha)
        {
            Index = index;
            Rgb = rgb;
            Alpha = alpha;
        }

        public TileIndex Index { get; }

        /// <summary>The colour bytes; null when the tile carries none.</summary>
        public byte[] Rgb { get; }

        /// <summary>The transparency bytes; null when the tile carries none.</summary>
        public byte[] Alpha { get; }
    }
}
