/*
 * Turns secondary objects into causes, one for each extended retrieval zone they fall in.
 * LoadSecondaryObjects pages through each sheet's secondary objects that are linked to the given
 * cause kinds and near the zones, and pairs each with its map geometry. Generate then copies each
 * object with geometry into every zone it intersects, tagged with that zone's farm group.
 * GenerateCauses runs the two steps in that order through the shared _secondaryObjects list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Spreading.CauseCopying
{
    public class SecondaryObjectCauseCopyTool
    {
        /// <summary>
        /// Each entry pairs a loaded secondary object with its map object, which stays null when
        /// LoadMapObjects returned nothing for that id.
        /// </summary>
        private readonly List<SecondaryObjectMapObject> _secondaryObjects;
        private readonly RetrievalZonesLoader _retrievalZonesLoader;

        /// <summary>
        /// Holds one cause for each matching pair of object and zone, so one object can appear
        /// several times.
        /// </summary>
        public List<Cause> GeneratedCauses { get; private set; }

        /// <summary>
        /// Generate sets this to GeneratedCauses.Count, so it counts generated causes, not loaded
        /// objects.
        /// </summary>
        public int SecondaryObjectsCount { get; private set; }

        public SecondaryObjectCauseCopyTool(RetrievalZonesLoader retrievalZonesLoader)
        {
            _secondaryObjects = new List<SecondaryObjectMapObject>();
            GeneratedCauses = new List<Cause>();
            _retrievalZonesLoader = retrievalZonesLoader;
        }

        public void GenerateCauses(DefaultFilterSettings defaultFilter, string defaultMapSRS, IEnumerable<Guid> causesObkIds, IEnumerable<SecondarySheet> sheets)
        {
            // Load must come first because Generate reads only what it left in _secondaryObjects.
            LoadSecondaryObjects(defaultFilter, defaultMapSRS, causesObkIds, sheets);
            Generate();
        }

        private void LoadSecondaryObjects(DefaultFilterSettings defaultFilter, string defaultMapSRS, IEnumerable<Guid> causesObkIds, IEnumerable<SecondarySheet> sheets)
        {
            var result = new BusinessResult<List<SecondaryObjectMapObject>>();
            using (var transformations = new TransformationCache())
            {
                // Zone bounding rectangles are projected from the map SRS to EPSG:3857 before
                // being put in the server filter; one transformation serves every sheet.
                var transformation = transformations.Get(defaultMapSRS, "EPSG:3857");
                foreach (var sheet in sheets)
                {
                    var filter = new SecondaryObjectFilter();
                    // FarmGroupIds is set below on this clone, not on the caller's defaultFilter.
                    filter.DefaultFilterSettings = defaultFilter.Clone();
                    filter.RespectThreshold = false;
                    filter.SheetId = sheet.Id;
                    filter.SheetRightLinkLevel = sheet.Level;
                    filter.AssociatedCauses = causesObkIds.ToList();
                    // Every sheet gets the same list: the distinct farm groups of all extended
                    // zones.
                    filter.DefaultFilterSettings.FarmGroupIds = _retrievalZonesLoader.ExtendedRetrievalZones.Select(it => it.FarmGroupId).Distinct().ToList();
                    filter.Intersecting = new List<IC.Common.Rectangle2d>();

                    foreach (var extendedRetrievalZone in _retrievalZonesLoader.ExtendedRetrievalZones)
                    {
                        filter.Intersecting.Add(transformation.Forward(extendedRetrievalZone.Geo.Bounding.Rect));
                    }

                    // Count runs with RespectThreshold off, and its value only sizes the wait
                    // indicator. Loading then runs with the threshold on.
                    var countResult = ServiceProviderHelper<IInputSecondaryObjectService>.Instance.Count(filter);
                    result.Merge(countResult);
                    const int packageSize = 100;
                    filter.RespectThreshold = true;
                    var message = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CauseCopyLoading");

                    using (var wait = new Wait(countResult.Value, message))
                    {
                        // The loop ends only when Load returns an empty page. LastLoadedId moves
                        // forward after each page so the next Load continues after the last object
                        // added.
                        while (true)
                        {
                            var businessResult = ServiceProviderHelper<IInputSecondaryObjectService>.Instance.Load(filter);
                            result.Merge(businessResult);
                            if (businessResult.Value.Count == 0)
                                break;
                            var mapObjects = new List<PVMapObject>();
                            // Ids are sent to LoadMapObjects in groups of 100, so 250 objects take
                            // three calls of 100, 100 and 50.
                            foreach (var batch in businessResult.Value.Select(item => item.MapObjectId).Batch(packageSize))
                            {
                                var businessResultGetObjects = ServiceProviderHelper<IMapService>.Instance.LoadMapObjects(batch.ToList(), sheet.Id, PV.Common.Map.SheetBusinessKindKind.SecondaryObject);
                                result.Merge(businessResultGetObjects);
                                mapObjects.AddRange(businessResultGetObjects.Value);
                            }
                            // ToDictionary throws if LoadMapObjects returns the same Id twice.
                            var dico = mapObjects.ToDictionary(item => item.Id);

                            foreach (var obj in businessResult.Value)
                            {
                                PVMapObject mapObject;
                                // A missing id leaves mapObject null. The object is still stored,
                                // but Generate skips it.
                                dico.TryGetValue(obj.MapObjectId, out mapObject);
                                var item = new SecondaryObjectMapObject();
                                item.SecondaryObject = obj;
                                item.MapObject = mapObject;
                                _secondaryObjects.Add(item);
                            }
                            filter.LastLoadedId = _secondaryObjects[_secondaryObjects.Count - 1].SecondaryObject.Id;
                            // _secondaryObjects also holds objects from earlier sheets, so Min
                            // keeps the position from going past this sheet's count.
                            wait.Position = Math.Min(_secondaryObjects.Count, countResult.Value);
                        }
                    }
                }
            }
        }

        private void Generate()
        {
            var causes = new Causes();
            // Only objects with map geometry become causes, since CreateCause reads MapObject.Wkb.
            foreach (var obj in _secondaryObjects.Where(o => o.MapObject != null))
                causes.Add(CreateCause(obj));

            var message = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CauseCopyComputing");
            foreach (var extendedRetrievalZone in _retrievalZonesLoader.ExtendedRetrievalZones)
            {
                // Find gives candidates near the zone's bounding rectangle. The exact geometry
                // test comes below.
                var result = causes.Find(extendedRetrievalZone.Geo.Bounding.Rect);
                using (var wait = new Wait(result.Count(), message))
                {
                    foreach (var obj in result)
                    {
                        // A cause with no farm group matches any zone; one with a farm group
                        // matches only zones of that same group.
                        if (obj.Geo.Intersects(extendedRetrievalZone.Geo) && (!obj.FarmGroupId.HasValue || (obj.FarmGroupId.HasValue && obj.FarmGroupId == extendedRetrievalZone.FarmGroupId)))
                        {
                            // A new Cause is made for every zone it matches, so a cause in two
                            // zones yields two entries, each with that zone's farm group.
                            var geoObj = new Cause(obj);
                            geoObj.FarmGroupId = extendedRetrievalZone.FarmGroupId;
                            GeneratedCauses.Add(geoObj);
                        }
                        wait.Position++;
                    }
                }
            }

            SecondaryObjectsCount = GeneratedCauses.Count;
        }

        private static Cause CreateCause(SecondaryObjectMapObject obj)
        {
            // SourceId is the secondary object's Guid as a string, and Geo is read from the map
            // object's WKB in its own SRS.
            return new Cause
            {
                SourceId = obj.SecondaryObject.Id.ToString(),
                SourceObjectBusinessKindId = obj.SecondaryObject.ObjectBusinessKindId,
                Geo = GeometryBase.FromWKB(obj.MapObject.Wkb, obj.MapObject.SrsId),
                FarmGroupId = obj.SecondaryObject.FarmGroupId
            };
        }
    }
}
