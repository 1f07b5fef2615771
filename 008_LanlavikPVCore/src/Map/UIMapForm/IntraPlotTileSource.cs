/*
 * Serves map tiles for one intra-plot raster, identified by the "Id" entry of the connection
 * string, from the raster streaming service. OpenAsync must run before any tile request, because
 * it builds the transparent tile and the "not found" response and sets a spherical Mercator world
 * schema. Levels numbered below the first intra-plot level get the transparent tile. Levels
 * outside the intra-plot set get the not-found response. All other levels are fetched from the
 * service through a single-thread batching queue.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Rasters;
using Lanlavik.IC.Core.Web;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
	public class IntraPlotTileSource : TileSource
	{
		private readonly HashSet<int> _managedLevels;

		private readonly int _topLevel;

		private Guid _intraPlotRasterId;

		private byte[] _transparentTile;

		private GetTileResponse _noTile;

		private readonly SingleThreadBatching<GetTileResponse> _batching;

		public IntraPlotTileSource(ConnectionString cs)
		{
			_batching = new SingleThreadBatching<GetTileResponse>();
			_intraPlotRasterId = new Guid(cs["Id"]);
			int[] intraPlotTileLevels = MapHelper.GetIntraPlotTileLevels();
			// The first entry of the level list is the threshold: any requested level numbered
			// below it is answered locally with the transparent tile.
			_topLevel = intraPlotTileLevels[0];
			_managedLevels = new HashSet<int>(intraPlotTileLevels);
		}

		public override Task<GetTileResponse> GetTileAsync(TileIndex index, GetTileHints hints = GetTileHints.None)
		{
			// For example, with intra-plot levels {16, 17, 18}, a level 12 request gets the
			// transparent tile. A level 20 request gets the not-found response. A level 17 request
			// goes to the service.
			if (index.Level < _topLevel)
			{
				return Task.FromResult(new GetTileResponse(WebResponseErrors.None, string.Empty, new Tile(index, _transparentTile)));
			}
			if (!_managedLevels.Contains(index.Level))
			{
				return Task.FromResult(_noTile);
			}
			return _batching.DoAsync(delegate(int done)
			{
				// The service configuration is aligned with the main singleton's current
				// configuration only when done is 0, before the tile is requested.
				if (done == 0)
				{
					ServiceProvider.Instance.ChangeConfigWithCurrentConfigOfMainSingleton();
				}
				LoadIntraPlotRasterTileParameters loadIntraPlotRasterTileParameters = new LoadIntraPlotRasterTileParameters();
				loadIntraPlotRasterTileParameters.QuadKey = index.QuadKey;
				loadIntraPlotRasterTileParameters.IntraPlotRasterId = _intraPlotRasterId;
				LoadIntraPlotRasterTileParameters parameters = loadIntraPlotRasterTileParameters;
				ResponseDataRaster responseDataRaster = ServiceProviderHelper<IRasterStreamingService>.Instance.LoadIntraPlotRasterTile(parameters);
				using (MemoryStream memoryStream = new MemoryStream())
				{
					StreamExtension.CopyTo(responseDataRaster.Stream, memoryStream);
					// The response stream is closed once its bytes are copied. An empty body means
					// the service has no tile for this quad key and is reported with the not-found
					// response.
					responseDataRaster.Stream.Close();
					byte[] array = memoryStream.ToArray();
					if (array.Length == 0)
					{
						return _noTile;
					}
					Tile tile = new Tile(index, array);
					return new GetTileResponse(WebResponseErrors.None, string.Empty, tile);
				}
			});
		}

		public override Task<bool> OpenAsync()
		{
			TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
			// Both cached answers used by GetTileAsync are created here, so tile requests depend
			// on this having run first.
			_noTile = new GetTileResponse(WebResponseErrors.Unreachable, "not found", null);
			_transparentTile = MakeTransparentTile();
			base.Schema = TileSchema.CreateSphericalMercatorWorldSchema();
			IsOpen = true;
			taskCompletionSource.SetResult(result: true);
			return taskCompletionSource.Task;
		}

		private static byte[] MakeTransparentTile()
		{
			using (Bitmap bitmap = new Bitmap(256, 256, PixelFormat.Format32bppArgb))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					// An alpha of 0 makes every pixel of the 256×256 PNG fully transparent.
					graphics.Clear(Color.FromArgb(0, 255, 255, 255));
					using (MemoryStream memoryStream = new MemoryStream())
					{
						bitmap.Save(memoryStream, ImageFormat.Png);
						return memoryStream.ToArray();
					}
				}
			}
		}
	}
}
