/*
 * Writes zones to the exclusion-zone service in batches of at most ten, one batch per MoveNext
 * call. Each zone becomes an exclusion record plus a new map object on the given sheet. Position
 * tracks the fraction of zones sent, and each batch's business result is merged into Br when the
 * caller has set one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map;
using Lanlavik.ServiceModel;
using Lanlavik.IC.Common.Linq;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{

    public class ExclusionSPZoneSaver : Progressable
    {
        int _nextIndex;
        readonly IList<Zone> _zones;
        public Guid FarmId { get; private set; }
        public Guid SheetId { get; private set; }
        public IReadOnlyDictionary<ObjectKind, ObjectBusinessKind> ObjectKindIndex { get; private set; }
        public BusinessResult Br { get; set; }


        public ExclusionSPZoneSaver(IList<Zone> zones, Guid sheetId, Guid farmId, IReadOnlyDictionary<ObjectKind, ObjectBusinessKind> objectKindIndex)
        {

            _zones = zones;
            _nextIndex = (0);
            SheetId = sheetId;
            FarmId = farmId;
            ObjectKindIndex = objectKindIndex;

        }

        public override bool MoveNext()
        {
            if (_nextIndex >= _zones.Count)
            {
                return false;
            }

            // A batch holds ten zones or whatever remains: 23 zones give batches of 10, 10 and 3,
            // with Position at 10/23, 20/23 and 1.
            var length = System.Math.Min(_zones.Count - _nextIndex, 10);
            var relevantZones = _zones.IndexRange(_nextIndex, length).Select(item => CreateExclusionSPZone(item)).ToList();

            var br = ServiceProviderHelper<IInputExclusionSPZoneService>.Instance.Add(relevantZones);

            // If Br is left null, the service results are not kept.
            if (Br != null)
            {
                Br.Merge(br);
            }
            _nextIndex += length;
            Position = (double)_nextIndex / (double)_zones.Count;
            return true;


        }
        private ExclusionSPZoneMapObject CreateExclusionSPZone(Zone zone)
        {
            var mapObject = CreateMapObject(zone.Geometry);
            // The dictionary indexer throws KeyNotFoundException if ObjectKindIndex has no entry
            // for the surface kind's exclusion-zone object kind.
            ExclusionSPZone exclSPZone = new ExclusionSPZone()
            {
                Id = zone.Id,
                ExclusionCauseId = zone.Cause.Id,
                FarmId = FarmId,
                SPEKindId = zone.SurfaceKind.Id,
                Distance = zone.Distance,
                ObjectBusinessKindId = ObjectKindIndex[zone.SurfaceKind.ExclusionZoneObjectKind].Id,
                MapObjectId = mapObject.Id
            };
            // The map object carries the same business kind as the zone record and is tied to
            // SheetId.
            mapObject.ObjectBusinessKindId = exclSPZone.ObjectBusinessKindId;
            mapObject.SheetId = SheetId;
            return new ExclusionSPZoneMapObject() { Zone = exclSPZone, MapObject = mapObject };
        }

        private static PVMapObject CreateMapObject(GeometryBase g)
        {
            // Each call creates a new Guid, so every saved zone gets its own map object id.
            return MapToolHelper.GeoObjectToPVMapObject(new GeoObject(Guid.NewGuid(), g));
        }
    }

}
