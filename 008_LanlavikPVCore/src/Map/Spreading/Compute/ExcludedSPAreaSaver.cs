/*
 * Turns the excluded areas held in a Results collection into ExcludedSPAreaMapObject records and
 * hands them to IInputExcludedSPAreaServiceHelper in batches, one batch per MoveNext call. The
 * first call flattens the excluded areas of every Result into a list of SaveItem pairs, so each
 * area keeps a link to the Result whose spreading target it belongs to. Later calls walk that list
 * with _nextIndex. Each record gets a new map object that carries the sheet id and the business
 * kind looked up in ObjectKindIndex. Service results are merged into Br when a caller has set it.
 */
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class ExcludedSPAreaSaver : Progressable
    {
        #region Properties

        public Guid SheetId { get; private set; }
        public IReadOnlyDictionary<ObjectKind, ObjectBusinessKind> ObjectKindIndex { get; private set; }
        public Results Results { get; private set; }
        /// <summary>
        /// Optional sink for service results; when it is null, each batch's BusinessResult is
        /// dropped.
        /// </summary>
        public Lanlavik.Data.BusinessResult Br { get; set; }
        public ExcludedSPAreaSaver(
            Results results,
            Guid sheetId,
            IReadOnlyDictionary<ObjectKind, ObjectBusinessKind> objectKindIndex)
        {
            SheetId = sheetId;
            ObjectKindIndex = objectKindIndex;
            Results = results;
            // Starting at zero, with _toSave still null, makes the first MoveNext build the work
            // list.
            _nextIndex = 0;
            Position = 0.0;
        }

        #endregion Properties

        #region Progressable interface

        /// <summary>
        /// Keeps an area together with its parent Result, because the saved record needs the id of
        /// the parent's SpreadingTarget.
        /// </summary>
        private class SaveItem
        {
            public Result Parent { get; private set; }
            public ExcludedArea Area { get; private set; }
            public SaveItem(Result parent, ExcludedArea area)
            {
                Parent = parent;
                Area = area;
            }
        }

        private int _nextIndex;
        private List<SaveItem> _toSave;

        public override bool MoveNext()
        {
            if (_toSave == null)
            {
                // Built only once, on the first call, so areas added to Results afterwards are not
                // saved by this instance.
                _toSave = Results.Values
                    .SelectMany(r => r.ExcludedAreas.Values().Select(area => new SaveItem(r, area)))
                    .ToList();
            }

            // With no areas at all, this returns false on the first call and Position stays 0.
            if (_nextIndex >= _toSave.Count)
            {
                return false;
            }

            // At most 10 areas go out per call. For example, 23 areas give blocks of 10, 10 and 3,
            // with Position 10/23, 20/23 and then 1.
            var blockSize = System.Math.Min(_toSave.Count - _nextIndex, 10);

            var excludedAreas = _toSave
                .IndexRange(_nextIndex, blockSize)
                .Select(item => CreateExcludedArea(item))
                .ToList(); 

            var br = IInputExcludedSPAreaServiceHelper.Instance.Add(excludedAreas);

            if (Br != null)
            {
                Br.Merge(br);
            }

            _nextIndex += blockSize;

            Position = (double)_nextIndex / (double)_toSave.Count;

            return true;
        }

        private ExcludedSPAreaMapObject CreateExcludedArea(SaveItem saveItem)
        {
            var result = new ExcludedSPAreaMapObject();
            result.MapObject = CreateMapObject(saveItem.Area.Geometry);
            result.ExcludedSPArea = new ExcludedSPArea();
            result.ExcludedSPArea.SpreadingUnitId = saveItem.Parent.SpreadingTarget.Id;
            result.ExcludedSPArea.Id = saveItem.Area.Id;
            result.ExcludedSPArea.SPEKindId = saveItem.Area.SurfaceKind.Id;
            // The excluded-area object kind of the surface kind must be a key in ObjectKindIndex
            // for this lookup to succeed.
            result.ExcludedSPArea.ObjectBusinessKindId = ObjectKindIndex[saveItem.Area.SurfaceKind.ExcludedAreaObjectKind].Id; 
            // Takes the first non-null BadAbility across the area's zones, or null when no zone
            // has one.
            result.ExcludedSPArea.BadAbility = saveItem
                .Area
                .Zones
                .Select(item => item.BadAbility)
                .Where(item => item != null)
                .FirstOrDefault(); // Only one bad ability for now. 
            result.ExcludedSPArea.MapObjectId = result.MapObject.Id;
            result.MapObject.ObjectBusinessKindId = result.ExcludedSPArea.ObjectBusinessKindId;
            result.MapObject.SheetId = SheetId; 
            result.ExcludedSPArea.ExclusionCauses = new List<ExcludedSPAreaCause>();
            var causeDistances = saveItem.Area.Zones
                .SelectMany(item => item.CauseDistances)
                .ToList();
            // Sorting by kind puts equal kinds next to each other, which Unique needs because it
            // only collapses adjacent equal items.
            causeDistances.Sort((a, b) => a.CauseObjectKind.ObjectKind - b.CauseObjectKind.ObjectKind);
            // Unique packs one item per run of equal CauseObjectKind at the front and returns
            // their count, and the tail is then cut off. For example, kinds [3, 1, 3] sort to [1,
            // 3, 3] and end as [1, 3], giving one cause per object kind.
            var uniqueCount = Lanlavik.IC.Common.Std.Unique(causeDistances, new LambdaEqualityComparer<CauseDistance>((a, b) => a.CauseObjectKind == b.CauseObjectKind, null));
            causeDistances.RemoveRange(uniqueCount, causeDistances.Count - uniqueCount);
            foreach (var item in causeDistances)
            {
                var cause = new ExcludedSPAreaCause(); 
                cause.Distance = item.Distance;
                cause.ObjectKindId = item.CauseObjectKind.Id;
                result.ExcludedSPArea.ExclusionCauses.Add(cause);
            }
            return result;
        }

        private static PVMapObject CreateMapObject(GeometryBase g)
        {
            // Each call wraps the geometry in a GeoObject with a new Guid, so every saved area
            // gets its own map object id.
            return MapToolHelper.GeoObjectToPVMapObject(new GeoObject(Guid.NewGuid(), g));
        }

        #endregion Progressable interface
    }
}
