/*
 * Loads the SNA records lying around a set of spreading targets, page by page, into Snas together
 * with their map objects. On the first MoveNext it builds a filter from the targets' distinct farm
 * ids, HarvestYearId and the union of their bounding boxes projected to EPSG:3857. It counts the
 * matches without the paging threshold, and then each call loads one page using the id of the last
 * loaded SNA as a cursor. SpreadingTargets and HarvestYearId have to be set before that first
 * call, because the filter is built once and reused.
 */
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map.SNA;
using System;
using System.Collections.Generic;
using System.Linq;

using IMapServiceHelper = Lanlavik.PV.Core.Map.IMapServiceHelper;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    /// <summary>
    /// Minimal view of a spreading target for the SNA search: the geometry gives the search box,
    /// and the farm id feeds the farm filter.
    /// </summary>
    public class SnasSetupSpreadingTarget
    {
        public Guid FarmId { get; private set; }
        public GeometryBase Geometry { get; private set; }

        public SnasSetupSpreadingTarget(GeometryBase geometry, Guid farmId)
        {
            Geometry = geometry;
            FarmId = farmId;
        }

        /// <summary>
        /// Reads the geometry from the sheet entry for mapObjectId, so the sheet must hold that id.
        /// </summary>
        public SnasSetupSpreadingTarget(SheetRef spreadingTargetSheet, Guid mapObjectId, Guid farmId)
        {
            Geometry = spreadingTargetSheet.Get(mapObjectId).Geometry;
            FarmId = farmId;
        }
    }

    public class SnasSetup : Progressable
    {
        /// <summary>
        /// Null until the first MoveNext; once it is set, counting has been done.
        /// </summary>
        private SnaFilter _filter;
        private int _expectedCount;

        public IList<SnasSetupSpreadingTarget> SpreadingTargets { get; set; }
        public SheetRef Sheet { get; set; }
        public Guid HarvestYearId { get; set; }
        public List<SnaMapObject> Snas { get; private set; }

        public SnasSetup()
        {
            Snas = new List<SnaMapObject>();
        }

        #region Progressable implementations

        public override bool MoveNext()
        {
            if (_filter == null)
            {
                _filter = MakeFilter();
                _filter.RespectThreshold = false;
                var er = IInputSnaServiceHelper.Instance.Count(_filter);
                _expectedCount = er.Value;
                // When nothing matches, loading ends at once with progress at 1.
                if (_expectedCount == 0)
                {
                    Position = 1d;
                    return false;
                }
            }

            // Loads after the count respect the page threshold, so each call gets one page.
            _filter.RespectThreshold = true;

            var br = IInputSnaServiceHelper.Instance.Load(_filter);

            // An empty page ends loading, even if fewer SNAs than counted were loaded.
            if (br.Value.Count == 0)
            {
                Position = 1d;
                return false;
            }

            var items = new List<SnaMapObject>(br.Value.Count);

            foreach (var sna in br.Value)
            {
                // A null Sheet, or an id missing from it, leaves MapObject null so the batch load
                // below can fill it.
                var snalMapObject = Sheet?.Get(sna.MapObjectId);
                items.Add(new SnaMapObject(sna, snalMapObject != null ? MapToolHelper.MakePVMapObject(snalMapObject) : null));
            }

            var mapObjectIds = items
                .Where(item => item.MapObject == null)
                .Select(item => item.Sna.MapObjectId)
                .ToList();

            if (mapObjectIds.Count > 0)
            {
                var result = IMapServiceHelper.Instance.LoadDicMapObjects(mapObjectIds);
                foreach (var item in items.Where(item => item.MapObject == null))
                {
                    // Ids absent from the service result leave MapObject null.
                    result.Value.TryGetValue(item.Sna.MapObjectId, out var mapObject);
                    item.MapObject = mapObject;
                }
            }

            Snas.AddRange(items);

            // The next page starts after the id of the last SNA loaded so far.
            _filter.LastLoadedId = Snas[Snas.Count - 1].Sna.Id;

            // Capped at 1. For example, 30 of 120 SNAs gives 0.25.
            Position = Lanlavik.Math.Min(1f, (float)Snas.Count / (float)_expectedCount);

            return true;
        }

        #endregion Progressable implementations

        #region Other methods

        /// <summary>
        /// Creates one filter (only the current harvest year is included !). 
        /// </summary>
        /// <returns></returns>
        private SnaFilter MakeFilter()
        {
            var result = new SnaFilter();
            result.DefaultFilterSettings = new DefaultFilterSettings();
            result.DefaultFilterSettings.FarmGroupIds = null;
            // Distinct keeps one id per farm when several targets share a farm.
            result.DefaultFilterSettings.FarmIds = SpreadingTargets.Select(plot => plot.FarmId).Distinct().ToList();
            result.DefaultFilterSettings.HarvestYearId = HarvestYearId;
            result.GeometryBounding = GetFrustum();
            result.RespectThreshold = false;
            return result;
        }

        /// <summary>
        /// Calculates the frustum occupied by the loaded plots. The coordinate system has been changed to be web mercator.  
        /// </summary>
        /// <returns></returns>
        private Rectangle2d GetFrustum()
        {
            // With no targets, the search box is a default Rectangle2d.
            if (SpreadingTargets.Count == 0)
            {
                return new Rectangle2d();
            }

            var boundings = SpreadingTargets.Select(item => item.Geometry.Bounding.Rect);
            // Union of all target boxes, still in the targets' own coordinate system.
            var result = Rectangle2d.Union(boundings);
            using (var cache = new Lanlavik.IC.Projections.TransformationCache())
            {
                // Projects the box from the first target's SrsId to web mercator, so all targets
                // are taken to share that system. The cache is disposed right after this single
                // transform.
                result = cache.Get(SpreadingTargets.First().Geometry.SrsId, "EPSG:3857").Forward(result);
            }
            return result;
        }

        #endregion Other methods
    }
}
