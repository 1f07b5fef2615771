/*
 * Serves tiles from a WMTS service, reusing the given connection string with its Type forced to
 * "Wmts". OpenAsync downloads the capabilities, finds the layer named by the source, picks a tile
 * matrix set, trims it, and opens the source with it. Schema and IsOpen are set only when every
 * one of these steps succeeds; otherwise the task yields false. Tile requests are passed unchanged
 * to the WMTS source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Rasters;
using Lanlavik.IC.Core.Web.Wmts;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
	public class SentinelTileSource : TileSource
	{
		private readonly WmtsSource _source;

		public SentinelTileSource(ConnectionString cs)
		{
			// The entries are copied into a builder so that Type can be set before the WmtsSource
			// is created.
			ConnectionStringBuilder connectionStringBuilder = new ConnectionStringBuilder(cs.Select((ConnectionString.KeyValue item) => new ConnectionStringBuilder.KeyValue(item.Key, item.Value)));
			connectionStringBuilder["Type"] = "Wmts";
			_source = new WmtsSource(connectionStringBuilder.ToConnectionString());
		}

		private static TileMatrixSet ChooseTileMatrixSet(Capabilities cap, Layer layer)
		{
			Dictionary<string, TileMatrixSet> sets = cap.Contents.TileMatrixSets.ToDictionary((TileMatrixSet item) => item.Identifier);
			// Among the layer's linked sets that exist in the capabilities and use a Web Mercator
			// CRS, the set whose first matrix has the widest tiles wins, so a set with 512 px
			// tiles beats one with 256 px. If no set qualifies, MaxBy yields null and the general
			// helper's choice is used.
			TileMatrixSetLink tileMatrixSetLink = layer.TileMatrixSetLinks.Where((TileMatrixSetLink item) => sets.ContainsKey(item.TileMatrixSet)).Where((TileMatrixSetLink item) => WmtsHelper.IsWebMercatorCrs(sets[item.TileMatrixSet])).MaxBy((TileMatrixSetLink item) => sets[item.TileMatrixSet].TileMatrices[0].TileWidth, null);
			if (tileMatrixSetLink == null)
			{
				int index = WmtsHelper.ChooseTileMatrixSet(cap, layer, null);
				return sets[layer.TileMatrixSetLinks[index].TileMatrixSet];
			}
			return sets[tileMatrixSetLink.TileMatrixSet];
		}

		public override Task<bool> OpenAsync()
		{
			return _source.DownloadCapabilitiesAsync().ContinueWith(delegate(Task<Capabilities> t)
			{
				Capabilities result = t.Result;
				if (result == null)
				{
					return false;
				}
				Layer layer = result.Contents.Layers.FirstOrDefault((Layer item) => item.Identifier == _source.LayerName);
				if (layer == null)
				{
					return false;
				}
				TileMatrixSet tileMatrixSet = ChooseTileMatrixSet(result, layer);
				// The ",DATE" suffix is appended after the set has been chosen, so the source is
				// opened with the amended identifier.
				if (layer.Identifier == "DATE_LAYER")
				{
					layer.Identifier += ",DATE";
				}
				if (WmtsHelper.IsWebMercatorCrs(tileMatrixSet))
				{
					// Matrices with a scale denominator below 10000 are removed, which drops the
					// most zoomed-in levels from the schema.
					tileMatrixSet.TileMatrices.RemoveAll((TileMatrix item) => item.ScaleDenominator < 10000.0);
				}
				if (!_source.Open(result, layer, tileMatrixSet))
				{
					return false;
				}
				base.Schema = _source.Schema;
				IsOpen = true;
				return true;
			});
		}

		public override Task<GetTileResponse> GetTileAsync(TileIndex index, GetTileHints hints = GetTileHints.None)
		{
			return _source.GetTileAsync(index, hints);
		}
	}
}
