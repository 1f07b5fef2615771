// Stand-in for the maker's framework classes Lanlavik.IC.Core.Rasters.TileSource, GetTileResponse and GetTileHints: a
// source of raster tiles (a tile service, the product's own rasters), opened before its tiles are asked, which gives each
// tile of its schema, with how the request ended.
using System.Threading.Tasks;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Web;

namespace Lanlavik.IC.Core.Rasters
{
    /// <summary>What the map tells a source of the tile it asks (whether it is shown now or fetched ahead).</summary>
    public enum GetTileHints
    {
        None = 0,
        Unspecified = None,
        /// <summary>The tile is shown at once.</summary>
        Visible = 1,
        /// <summary>The tile is fetched ahead of its showing.</summary>
        Prefetch = 2
    }

    /// <summary>A tile a source gave (null when it has none), with how the request ended.</summary>
    public class GetTileResponse
    {
        public GetTileResponse(WebResponseErrors status, string message, Tile tile)
        {
            Status = status;
            Message = message;
            Tile = tile;
        }

        public WebResponseErrors Status { get; }

        public string Message { get; }

        public Tile Tile { get; }
    }

    public abstract class TileSource
    {
        /// <summary>The tiles the source gives; known once it is opened.</summary>
        public TileSchema Schema { get; protected set; }

        /// <summary>Whether the source is opened.</summary>
        public bool IsOpen { get; protected set; }

        /// <summary>Opens the source (reads what it offers); false when it cannot be.</summary>
        public abstract Task<bool> OpenAsync();

        /// <summary>The tile of that index.</summary>
        public abstract Task<GetTileResponse> GetTileAsync(TileIndex index, GetTileHints hints = GetTileHints.None);
    }
}
