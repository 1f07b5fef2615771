/*
 * Writes computed zones to the exclusion zone service in batches, as a Progressable whose MoveNext
 * sends the next batch. Each Zone becomes an ExclusionZoneMapObject. It pairs a new map object
 * built from the zone geometry and placed on the given sheet with a record linking the farm, the
 * zone's cause, its surface kind and its distance. The business result of each batch is merged
 * into Br when Br is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common.Linq;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map.Spreading.Compute;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    /// <summary>
    /// Sauvegarde les zones d'exclusion en base par paquets successifs.
    /// </summary>
    public class ZonesSaver : Progressable
    {
        /// <summary>
        /// Index of the first zone not yet sent; only MoveNext advances it.
        /// </summary>
        private int _nextIndex;
        private readonly IList<Zone> _zones;

        public Guid FarmId { get; private set; }
        public Guid SheetId { get; private set; }
        public IReadOnlyDictionary<ObjectKind, ObjectBusinessKind> ObjectKindIndex { get; private set; }

        /// <summary>
        /// Résultat du traitement, agrége pour chaque appel à <see cref="MoveNext"/>.
        /// </summary>
        public Lanlavik.Data.BusinessResult Br { get; set; }

        public ZonesSaver(IList<Zone> zones, Guid sheetId, Guid farmId, IReadOnlyDictionary<ObjectKind, ObjectBusinessKind> objectKindIndex)
        {
            _zones = zones;
            _nextIndex = 0;
            SheetId = sheetId;
            FarmId = farmId;
            ObjectKindIndex = objectKindIndex;
        }

        public override bool MoveNext()
        {
            // Returns false once every zone has been sent. An empty list returns false on the
            // first call and leaves Position unchanged.
            if (_nextIndex >= _zones.Count)
                return false;
            
            // Batches hold at most 10 zones. For example, 25 zones go out as 10, 10 and 5, with
            // Position at 0.4, 0.8 and 1.0 after each call.
            int count = Math.Min(_zones.Count - _nextIndex, 10);

            var exclusionZones = _zones.IndexRange(_nextIndex, count).Select(item => CreateExclusionZone(item)).ToList();
            var br = ServiceProviderHelper<IInputExclusionZoneService>.Instance.Add(exclusionZones);
            // When Br is unset, each batch's result is discarded.
            if (Br != null)
                Br.Merge(br);

            _nextIndex += count;
            Position = (double)_nextIndex / _zones.Count;
            return true;
        }

        private ExclusionZoneMapObject CreateExclusionZone(Zone zone)
        {
            var ez = new ExclusionZoneMapObject();
            ez.MapObject = CreateMapObject(zone.Geometry);          // Le wizard des géométries calcule les boîtes englobante etc.
            ez.Zone = new ExclusionZone();
            // Keeps the Id the Zone received when it was computed.
            ez.Zone.Id = zone.Id;
            ez.Zone.ExclusionCauseId = zone.Cause.Id;
            ez.Zone.FarmId = FarmId;
            ez.Zone.SPEKindId = zone.SurfaceKind.Id;
            ez.Zone.Distance = zone.Distance;
            // Throws KeyNotFoundException when the index has no business kind for the surface
            // kind's exclusion zone object kind.
            ez.Zone.ObjectBusinessKindId = ObjectKindIndex[zone.SurfaceKind.ExclusionZoneObjectKind].Id;
            ez.Zone.MapObjectId = ez.MapObject.Id;

            ez.MapObject.ObjectBusinessKindId = ez.Zone.ObjectBusinessKindId;
            ez.MapObject.SheetId = SheetId;
            return ez;
        }

        private static Lanlavik.PV.Common.Map.PVMapObject CreateMapObject(Lanlavik.IC.Core.Geometries.GeometryBase g)
        {
            // Each map object gets a fresh Guid, which CreateExclusionZone copies into
            // MapObjectId.
            return Lanlavik.PV.Core.Map.MapToolHelper.GeoObjectToPVMapObject(new Lanlavik.IC.Core.GeoObject(Guid.NewGuid(), g));
        }
    }
}
