/*
 * Adapts the generic PC-format sync base to planted grapes keyed by Guid. It supplies the node and
 * id-attribute filters and writes the key onto an entity. After a load, it gives new grapes
 * default protection kinds and false flags, and it merges the updated grapes through the
 * smartphone merge service. After an update, it multiplies every surface by the conversion value
 * of the ares plot-surface unit.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Sync;

namespace Lanlavik.PV.Core.Parcels.Plot;

public class SyncPCFormatPlantedGrapeService : SyncPCFormatServiceBase<PlantedGrape, Guid>, ISyncPCFormatPlantedGrapeService
{
	protected override LoadPCFormatFilter GetLoadPCFormatFilter()
	{
		return new LoadPCFormatFilter
		{
			PCFormatNode = PCFormatNode.PlantedGrape,
			IdAttributeName = PCFormatPlantedGrapeProperty.Id
		};
	}

	protected override UpdatePCFormatFilter GetUpdatePCFormatFilter()
	{
		return new UpdatePCFormatFilter
		{
			PCFormatNode = PCFormatNode.PlantedGrape
		};
	}

	protected override PlantedGrape SetKeyToEntity(PlantedGrape entity, Guid key)
	{
		entity.Id = key;
		return entity;
	}

	protected override void CompleteLoadedEntities(IEnumerable<PlantedGrape> addedEntities, IEnumerable<PlantedGrape> updatedEntities, Data.BusinessResult businessResult)
	{
		foreach (var plantedGrape in addedEntities)
		{
			plantedGrape.FrostProtectionKindId = FrostProtectionKind.NoProtection;
			plantedGrape.HailProtectionKindId = HailProtectionKind.NoProtection;
			plantedGrape.PFI = false;
			plantedGrape.SexualConfusion = false;
		}
		businessResult.Merge(SyncSmartPhoneMergeService.MergePlantedGrape(updatedEntities as List<PlantedGrape>));
	}

	protected override void CompleteUpdatedEntities(IEnumerable<PlantedGrape> addedEntities, IEnumerable<PlantedGrape> updatedEntities, Dictionary<Guid, Guid> switchedEntityIds, DeviceSyncFilter filter, Data.BusinessResult businessResult)
	{
		// The current loading mode is saved so it can be put back once the unit and its conversion
		// value have been read under LoadAllData.
		var previousLoadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
		SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.LoadAllData;
		var plotKindSurfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Ares, null, out var loadResult);
		businessResult.Merge(loadResult);

		if (businessResult.IsSuccess)
		{
			// One is the neutral factor, so when no ares unit is found the surfaces keep their
			// values.
			var plotUnitConversionFactor = decimal.One;
			if (plotKindSurfaceUnit != null)
			{
				plotUnitConversionFactor = UnitHelperService.GetConvertionValue(plotKindSurfaceUnit.Id, null, businessResult);
			}

			SyncSqlQueryService.CurrentSyncContext.LoadingMode = previousLoadingMode;

			// This is checked again because GetConvertionValue reports into the same
			// businessResult and can mark it as failed.
			if (businessResult.IsSuccess)
			{
				CompletePlantedGrapes(addedEntities, plotUnitConversionFactor);
				CompletePlantedGrapes(updatedEntities, plotUnitConversionFactor);
			}
		}
	}

	/// <summary>
	/// Scales each surface in place, so with a factor of 0.01 a surface of 250 becomes 2.5. Running
	/// it twice on the same entity would scale that surface twice.
	/// </summary>
	private static void CompletePlantedGrapes(IEnumerable<PlantedGrape> plantedGrapes, decimal plotUnitConversionFactor)
	{
		foreach (var plantedGrape in plantedGrapes)
		{
			plantedGrape.Surface *= plotUnitConversionFactor;
		}
	}
}
