/*
 * Answers WFS feature requests from a cache built per quadtree tile: only tiles missing for the
 * requested zone are downloaded, and their features are stored once by GML id in a dictionary and
 * a spatial index that every request is then queried against. OpenAsync must succeed first,
 * because it clears the cache and resets the tile schema to the server extent. Reset marks the
 * client as closed again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Collections.RTrees;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Web;
using Lanlavik.IC.Core.Web.Wfs;
using Lanlavik.IC.Core.VirtualSheets;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.Entities;

namespace Lanlavik.PV.Core.Map.Spreading.CauseCopying
{
  public class WfsClientCached
  {
    readonly WfsClient _client;
    readonly QuadtreeTileSchema _tileSchema;
    /// <summary>
    /// Each feature is indexed under the union of its geometries' bounding rectangles.
    /// </summary>
    readonly RTree<Feature> _featuresIndex;
    /// <summary>
    /// Keyed by GmlId so a feature returned by several overlapping tiles is stored once.
    /// </summary>
    readonly Dictionary<string, Feature> _features;

    public WfsClientCached()
    {
      _client = new WfsClient();
      _tileSchema = new QuadtreeTileSchema();
      _featuresIndex = new RTree<Feature>();
      _features = new Dictionary<string, Feature>();
    }

    public bool IsOpened { get; private set; }

    public string SrsId { get { return _client.SrsId; } }

    public void Reset(ConnectionString cs)
    {
      _client.Reset(cs);
      IsOpened = false;
    }

    public async Task<bool> OpenAsync()
    {
      // At most three attempts: failures on tries 1 and 2 loop, a failure on try 3 returns false.
      for (var tryCount = 1; ; ++tryCount)
      {
        if (!await _client.OpenAsync())
        {
          if (tryCount < 3)
            continue;
          return false;
        }
        break;
      }
      IsOpened = true;
      // Clearing here keeps features and tiles from an earlier connection out of the new cache.
      _features.Clear();
      _featuresIndex.Clear();
      _tileSchema.Reset(_client.Extent);
      return true;
    }

    public async Task<WfsClient.Response> DownloadAsync(Rectangle2d zone, Action<float> progress)
    {
      var level = _tileSchema.GetLevel(zone);
      var missing = _tileSchema.GetMissing(zone, level);
      if (missing.Count > 0)
      {
        var downloaded = new List<Tuple<TileIndex, WfsClient.Response>>();
        for (int i = 0; i < missing.Count; ++i)
        {
          // Reported before each tile, so with 4 tiles the values are 0, 0.25, 0.5 and 0.75.
          progress((float)i / missing.Count);

          var tile = missing[i];
          var tileResult = await DownloadRetry(_tileSchema.GetExtent(tile));
          if (tileResult.Status != WebResponseErrors.Ok)
            return new WfsClient.Response(tileResult.Status, tileResult.ErrorMsg, zone, new FeatureCollection());

          downloaded.Add(Tuple.Create(tile, tileResult));
        }
        _tileSchema.Add(downloaded.Select(item => item.Item1));

        foreach (var feature in downloaded.SelectMany(item => item.Item2.FeatureCollection.Members))
        {
          if (!_features.ContainsKey(feature.GmlId))
          {
            var bounding = Rectangle2d.Union(feature.Geometries.Select(item => item.Value.Bounding.Rect));
            _features.Add(feature.GmlId, feature);
            _featuresIndex.Add(bounding, feature);
          }
        }
      }

      var result = new WfsClient.Response(WebResponseErrors.Ok, string.Empty, zone, new FeatureCollection());
      // Query the whole cache, so features from tiles fetched by earlier calls are returned too.
      result.FeatureCollection.Members.AddRange(_featuresIndex.Find(zone).Select(item => item.Value));
      result.FeatureCollection.NumberMatched = result.FeatureCollection.Members.Count;
      result.FeatureCollection.NumberReturned = result.FeatureCollection.Members.Count;
      return result;
    }

    async Task<WfsClient.Response> DownloadRetry(Rectangle2d zone)
    {
      // Only timeouts are retried; any other status returns at once, and a third timeout is
      // returned unchanged.
      for (int i = 1; ; ++i)
      {
        var result = await _client.DownloadAsync(zone);
        if (result.Status != WebResponseErrors.Timeout)
          return result;
        if (i >= 3)
          return result;
      }
    }

  }
}
