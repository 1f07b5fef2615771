/*
 * Sends the excluded areas of every Result to the input excluded-area service in batches of up to
 * 100, one batch per MoveNext call. The first call flattens Results into (result, area) pairs;
 * _nextIndex then walks that list and Position reports the share already sent. CreateExcludedArea
 * turns each pair into an ExcludedAreaMapObject with a new map object for the geometry, the plot
 * and sheet ids, the business kind looked up in ObjectKindIndex, the zones' bad abilities and
 * their causes.
 */
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class ExcludedAreaSaver : Progressable
    {
        public Guid SheetId { get; private set; }
        public IReadOnlyDictionary<ObjectKind, ObjectBusinessKind> ObjectKindIndex { get; private set; }
        public Results Results { get; private set; }
        /// <summary>
        /// Optional; when it is null, the BusinessResult returned for each batch is dropped.
        /// </summary>
        public BusinessResult Br { get; set; }

        public ExcludedAreaSaver(Results results, Guid sheetId, IReadOnlyDictionary<ObjectKind, ObjectBusinessKind> objectKindIndex)
        {
            SheetId = sheetId;
            ObjectKindIndex = objectKindIndex;
            this.Results = results;
            _nextIndex = 0;
            Position = 0.0;
        }

        /// <summary>
        /// Keeps each area with its Result, so the plot id of the SpreadingTarget is still at hand
        /// when the area is saved.
        /// </summary>
        class SaveItem
        {
            public Result Parent { get; private set; }
            public ExcludedArea Area { get; private set; }
            public SaveItem(Result parent, ExcludedArea area)
            {
                Parent = parent;
                Area = area;
            }
        }

        int _nextIndex;
        List<SaveItem> _toSave;
        public override bool MoveNext()
        {
            // The list is built once, on the first call, so areas added to Results afterwards are
            // not picked up.
            if (_toSave == null)
            {
                _toSave = Results.Values.SelectMany((Result r) => r.ExcludedAreas.Values().Select((ExcludedArea area) => new SaveItem(r, area))).ToList();
            }

            if (_nextIndex >= _toSave.Count)
            {
                return false;
            }

            // With 250 areas the calls send 100, 100 and 50, Position goes 0.4, 0.8 and 1.0, and
            // the fourth call returns false.
            int count = Math.Min(_toSave.Count - _nextIndex, 100);
            List<ExcludedAreaMapObject> areasToSave = _toSave.IndexRange(_nextIndex, count).Select(item => CreateExcludedArea(item)).ToList();

            var br = ServiceProviderHelper<IInputExcludedAreaService>.Instance.Add(areasToSave);
            if (Br != null)
            {
                Br.Merge(br);
            }

            _nextIndex += count;
            Position = (double)_nextIndex / (double)_toSave.Count;
            return true;
        }


        ExcludedAreaMapObject CreateExcludedArea(SaveItem saveItem)
        {
            var poi = new ExcludedAreaMapObject();
            poi.MapObject = CreateMapObject(saveItem.Area.Geometry);
            poi.Area = new Lanlavik.PV.Common.Map.Spreading.ExcludedArea();

            poi.Area.PlotId = saveItem.Parent.SpreadingTarget.Id;
            poi.Area.Id = saveItem.Area.Id;
            poi.Area.SPEKindId = saveItem.Area.SurfaceKind.Id;
            poi.Area.ObjectBusinessKindId = ObjectKindIndex[saveItem.Area.SurfaceKind.ExcludedAreaObjectKind].Id;
            poi.Area.BadAbilities = saveItem.Area.Zones.Where(item => item.BadAbility.HasValue).Select(item => item.BadAbility.Value).Distinct().ToList();
            // Links the area to the map object built above; that object then gets the same
            // business kind and the sheet id.
            poi.Area.MapObjectId = poi.MapObject.Id;
            poi.MapObject.ObjectBusinessKindId = poi.Area.ObjectBusinessKindId;
            poi.MapObject.SheetId = SheetId;
            poi.Area.Causes = new List<ExcludedAreaCause>();
            var causes = saveItem.Area.Zones.SelectMany(item => item.CauseDistances).ToList();
            // Sorting on the numeric ObjectKind puts equal cause kinds next to each other before
            // Unique runs, and the list is cut to the length Unique returns: for kinds A, B, A
            // sorted to A, A, B and a return of 2, RemoveRange(2, 1) drops the last entry.
            causes.Sort((a, b) => (int)a.CauseObjectKind.ObjectKind - (int)b.CauseObjectKind.ObjectKind);
            int unique = causes.Unique(new LambdaEqualityComparer<CauseDistance>((a, b) => a.CauseObjectKind == b.CauseObjectKind));
            causes.RemoveRange(unique, causes.Count - unique);
            foreach (var c in causes)
            {
                var eac = new ExcludedAreaCause();
                eac.Distance = c.Distance;
                eac.ObjectKindId = c.CauseObjectKind.Id;
                poi.Area.Causes.Add(eac);
            }
            return poi;
        }

        /// <summary>
        /// Each call wraps the geometry with a fresh Guid, so every saved area gets its own map
        /// object even when geometries repeat.
        /// </summary>
        static PVMapObject CreateMapObject(GeometryBase g)
        {
            GeoObject geoObject = new GeoObject(Guid.NewGuid(), g);
            return MapToolHelper.GeoObjectToPVMapObject(geoObject);
        }
    }
}
