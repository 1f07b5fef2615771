/*
 * Saves exclusion zones for one farm to the exclusion-zone service, sending one batch of up to 10
 * per MoveNext call. Position reports the fraction saved. Each zone becomes a map object with a
 * new id, plus a zone record carrying the farm id, exclusion cause, surface kind and business
 * kind. Service results are merged into Br when Br is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Core.Map.Spreading.Compute;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Znt.Compute
{
	public class ExclusionZntZoneSaver : Progressable
	{
		private int _nextIndex;

		private readonly IList<Zone> _zones;

		public Guid FarmId
		{
			get;
			private set;
		}

		public IReadOnlyDictionary<ObjectKind, ObjectBusinessKind> ObjectKindIndex
		{
			get;
			private set;
		}

		public BusinessResult Br
		{
			get;
			set;
		}

		public ExclusionZntZoneSaver(IList<Zone> zones, Guid farmId, IReadOnlyDictionary<ObjectKind, ObjectBusinessKind> objectKindIndex)
		{
			_zones = zones;
			_nextIndex = 0;
			FarmId = farmId;
			ObjectKindIndex = objectKindIndex;
		}

		public override bool MoveNext()
		{
			// With an empty zone list the first call returns false and Position keeps its initial
			// value.
			if (_nextIndex >= _zones.Count)
			{
				return false;
			}
			// For example, 25 zones are saved in batches of 10, 10 and 5, giving Position 0.4, 0.8
			// and 1.0.
			int num = Math.Min(_zones.Count - _nextIndex, 10);
			List<ExclusionZntZoneMapObject> zones = (from item in _zones.IndexRange(_nextIndex, num)
				select CreateExclusionZone(item)).ToList();
			BusinessResult businessResult = ServiceProviderHelper<IInputExclusionZntZoneService>.Instance.Add(zones);
			Br?.Merge(businessResult);
			_nextIndex += num;
			base.Position = (double)_nextIndex / (double)_zones.Count;
			return true;
		}

		private ExclusionZntZoneMapObject CreateExclusionZone(Zone zone)
		{
			ExclusionZntZoneMapObject exclusionZntZoneMapObject = new ExclusionZntZoneMapObject();
			exclusionZntZoneMapObject.MapObject = CreateMapObject(zone.Geometry);
			exclusionZntZoneMapObject.Zone = new ExclusionZntZone();
			exclusionZntZoneMapObject.Zone.Id = zone.Id;
			exclusionZntZoneMapObject.Zone.ExclusionCauseId = zone.Cause.Id;
			exclusionZntZoneMapObject.Zone.FarmId = FarmId;
			exclusionZntZoneMapObject.Zone.ZntKindId = zone.SurfaceKind.Id;
			// The index must contain the exclusion-zone object kind of the zone's surface kind, or
			// the indexer throws. The zone and its map object share this business kind id.
			exclusionZntZoneMapObject.Zone.ObjectBusinessKindId = ObjectKindIndex[zone.SurfaceKind.ExclusionZoneObjectKind].Id;
			exclusionZntZoneMapObject.Zone.MapObjectId = exclusionZntZoneMapObject.MapObject.Id;
			exclusionZntZoneMapObject.MapObject.ObjectBusinessKindId = exclusionZntZoneMapObject.Zone.ObjectBusinessKindId;
			exclusionZntZoneMapObject.MapObject.SheetId = Guid.Empty;
			return exclusionZntZoneMapObject;
		}

		private static PVMapObject CreateMapObject(GeometryBase g)
		{
			return MapToolHelper.GeoObjectToPVMapObject(new GeoObject(Guid.NewGuid(), g));
		}
	}
}
