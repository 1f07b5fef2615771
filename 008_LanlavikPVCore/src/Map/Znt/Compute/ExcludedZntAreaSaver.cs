/*
 * Saves the excluded areas of every spreading result to the excluded-area service, sending one
 * batch of up to 100 per MoveNext call. Position is updated as the fraction saved, from 0 to 1.
 * The flat list of result and area pairs is built on the first MoveNext and is then walked with
 * _nextIndex. Each area becomes a map object with a new id, plus an area record tied to its
 * result's plot. Service results are merged into Br when Br is set.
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
	public class ExcludedZntAreaSaver : Progressable
	{
		/// <summary>
		/// Keeps each area with the result it came from, so the plot id can be read when the area
		/// is converted.
		/// </summary>
		private class SaveItem
		{
			public Result Parent
			{
				get;
				private set;
			}

			public ExcludedArea Area
			{
				get;
				private set;
			}

			public SaveItem(Result parent, ExcludedArea area)
			{
				Parent = parent;
				Area = area;
			}
		}

		private int _nextIndex;

		private List<SaveItem> _toSave;

		public IReadOnlyDictionary<ObjectKind, ObjectBusinessKind> ObjectKindIndex
		{
			get;
			private set;
		}

		public Results Results
		{
			get;
			private set;
		}

		public BusinessResult Br
		{
			get;
			set;
		}

		public ExcludedZntAreaSaver(Results results, IReadOnlyDictionary<ObjectKind, ObjectBusinessKind> objectKindIndex)
		{
			ObjectKindIndex = objectKindIndex;
			Results = results;
			_nextIndex = 0;
			base.Position = 0.0;
		}

		public override bool MoveNext()
		{
			if (_toSave == null)
			{
				// The list is built only once, so areas added to Results after the first call are
				// not saved.
				_toSave = (from r in Results.Values
					from area in r.ExcludedAreas.Values()
					select new SaveItem(r, area)).ToList();
			}
			if (_nextIndex >= _toSave.Count)
			{
				return false;
			}
			// For example, 250 areas are saved in batches of 100, 100 and 50, giving Position 0.4,
			// 0.8 and 1.0. The fourth call then returns false.
			int num = Math.Min(_toSave.Count - _nextIndex, 100);
			List<ExcludedZntAreaMapObject> objects = (from item in _toSave.IndexRange(_nextIndex, num)
				select CreateExcludedArea(item)).ToList();
			BusinessResult businessResult = ServiceProviderHelper<IInputExcludedZntAreaService>.Instance.Add(objects);
			Br?.Merge(businessResult);
			_nextIndex += num;
			base.Position = (double)_nextIndex / (double)_toSave.Count;
			return true;
		}

		private ExcludedZntAreaMapObject CreateExcludedArea(SaveItem saveItem)
		{
			ExcludedZntAreaMapObject excludedZntAreaMapObject = new ExcludedZntAreaMapObject();
			excludedZntAreaMapObject.MapObject = CreateMapObject(saveItem.Area.Geometry);
			excludedZntAreaMapObject.Area = new ExcludedZntArea();
			excludedZntAreaMapObject.Area.PlotId = saveItem.Parent.SpreadingTarget.Id;
			excludedZntAreaMapObject.Area.Id = saveItem.Area.Id;
			excludedZntAreaMapObject.Area.ZntKindId = saveItem.Area.SurfaceKind.Id;
			// The index must contain the excluded-area object kind of the area's surface kind; a
			// missing key makes the indexer throw. The map object below receives the same business
			// kind id.
			excludedZntAreaMapObject.Area.ObjectBusinessKindId = ObjectKindIndex[saveItem.Area.SurfaceKind.ExcludedAreaObjectKind].Id;
			excludedZntAreaMapObject.Area.MapObjectId = excludedZntAreaMapObject.MapObject.Id;
			excludedZntAreaMapObject.MapObject.ObjectBusinessKindId = excludedZntAreaMapObject.Area.ObjectBusinessKindId;
			excludedZntAreaMapObject.MapObject.SheetId = Guid.Empty;
			return excludedZntAreaMapObject;
		}

		private static PVMapObject CreateMapObject(GeometryBase g)
		{
			return MapToolHelper.GeoObjectToPVMapObject(new GeoObject(Guid.NewGuid(), g));
		}
	}
}
