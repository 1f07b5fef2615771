/*
 * Tile source that serves raster tiles for one raster object from a streaming service. The
 * constructor reads the raster id from the connection string, and OpenAsync completes at once with
 * a spherical Mercator world schema. Each GetTileAsync call hands a delegate to a single-thread
 * batching helper, and that delegate loads, deserializes and filters the tile.
 */
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Rasters;
using Lanlavik.ServiceModel;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
    public class UserTileSource : TileSource
    {
        private Guid _rasterId;
        private readonly SingleThreadBatching<GetTileResponse> _batching;

        public UserTileSource(ConnectionString cs)
            : base()
        {
            string id = cs["Id"];
            // new Guid throws if the Id entry is null or is not a valid GUID string.
            _rasterId = new Guid(id);
            _batching = new SingleThreadBatching<GetTileResponse>();
        }

        public override Task<bool> OpenAsync()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            this.Schema = TileSchema.CreateSphericalMercatorWorldSchema();
            this.IsOpen = true;
            tcs.SetResult(true);
            return tcs.Task;
        }

        public override Task<GetTileResponse> GetTileAsync(TileIndex index, GetTileHints hints = GetTileHints.Unspecified)
        {
            Task<GetTileResponse> taste = this._batching.DoAsync(delegate (int done)
            {
                // The service configuration is synced with the main singleton only when the
                // batching passes zero, and this happens before the load.
                if (done == 0)
                {
                    ServiceProvider.Instance.ChangeConfigWithCurrentConfigOfMainSingleton();
                }

                var rparams = new LoadRasterTileParameters { QuadKey = index.QuadKey, MapObjectId = this._rasterId };

                Lanlavik.ServiceModel.Streaming.ResponseDataRaster response = ServiceProviderHelper<IRasterStreamingService>.Instance.LoadRasterTile(rparams);
                Lanlavik.IC.Core.Rasters.Tile tile = null;
                if (response != null)
                {
                    if (!response.Br.HasViolations())
                    {
                        // The deserializer yields a sequence of tiles, and only the first one
                        // whose quad key matches the request is kept; otherwise tile stays null.
                        tile = RasterTileSerializer.Deserialize(response.Stream).FirstOrDefault(t => t.Index.QuadKey == index.QuadKey);
                    }
                    // The stream is closed for every non-null response, including ones where Br
                    // reports violations.
                    response.Stream.Close();
                }
                if (tile != null)
                {
                    return new GetTileResponse(IC.Core.Web.WebResponseErrors.None, string.Empty, tile);
                }
                // A null response, reported violations or no matching tile all end here as
                // NotFound.
                return new GetTileResponse(IC.Core.Web.WebResponseErrors.NotFound, "not found", null);
            });
            return taste;
        }
    }
}
