using System;
using System.IO;
using Lanlavik.IC.Core.Rasters;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>Upload of the tiles of a raster map object: the sheet and map object they belong to, the profile their
    /// pixels are merged with where a tile is already stored, and the stream of the serialised tiles (closed with the
    /// parameters).</summary>
    public class UploadRasterTileParameters : IDisposable
    {
        public Guid SheetId { get; set; }

        public Guid MapObjectId { get; set; }

        public Tile.Profil Profil { get; set; }

        public Stream Stream { get; set; }

        public void Dispose()
        {
            Stream?.Dispose();
        }
    }
}
