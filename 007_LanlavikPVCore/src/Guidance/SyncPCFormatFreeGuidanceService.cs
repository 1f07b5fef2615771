/*
 * Synchronizes free guidance records between the PC-format store and mobile devices in both
 * directions. LoadData reads FreeGuidance items from the FreeGuidance node for the device filter
 * carried by the sync context and returns added, updated and deleted sets. UpdateData takes those
 * three sets from the device and writes them back to the PC format, one batch per sync status.
 * Both methods set SyncSqlQueryService.CurrentSyncContext before calling SyncPCFormatService, and
 * both expect syncContext.Parameters to hold a DeviceSyncFilter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Guidance
{
	public class SyncPCFormatFreeGuidanceService : SyncPCServiceBase, ISyncPCFormatFreeGuidanceService
	{
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			SyncPCFormatService syncPCFormatService = new SyncPCFormatService();
			// The cast throws InvalidCastException if Parameters holds any other type; a null
			// Parameters gives a null filter.
			DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;

			// Receives the updated ids reported by the read, but only the entity sets go back to
			// the caller, so this value is dropped.
			IEnumerable updatedEntityIds = null;
			addedEntities = null;
			updatedEntities = null;
			deletedEntityIds = null;
			businessResult = new BusinessResult();

			// Set before the read so that SyncSqlQueryService works against this sync session.
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			// Items are keyed by their Guid Id. The out sets stay null unless this call assigns
			// them, and its messages are merged into businessResult.
			businessResult.Merge(syncPCFormatService.GetEntitiesFromPCFormat<FreeGuidance, Guid>(EntityKind.Collection, deviceSyncFilter, PCFormatNode.FreeGuidance, ThresholdConcept.FreeGuidance, item => item.Id, SyncMobilityDirection.PCFormatToMobility, "Id", out updatedEntityIds, out addedEntities, out updatedEntities, out deletedEntityIds));

			return syncContext;
		}

		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

			UpdateDataResult result = new UpdateDataResult();
			List<FreeGuidance> lstAddedEntities = new List<FreeGuidance>(addedEntities.Cast<FreeGuidance>());
			List<FreeGuidance> lstUpdatedEntities = new List<FreeGuidance>(updatedEntities.Cast<FreeGuidance>());
			List<FreeGuidance> lstDeletedEntities = new List<FreeGuidance>();
			List<Guid> deletedFreeGuidancesIds = new List<Guid>(deletedEntityIds.Cast<Guid>());

			PCFormatFromEntityParameters paramsSync = new PCFormatFromEntityParameters();
			DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;
			SyncPCFormatService syncPCFormatService = new SyncPCFormatService();

			businessResult = new BusinessResult();
			paramsSync.DeviceSyncFilter = deviceSyncFilter;
			paramsSync.EntityKind = EntityKind.Collection;
			paramsSync.PCFormatNode = PCFormatNode.FreeGuidance;
			paramsSync.SyncDirection = SyncMobilityDirection.MobilityToPCFormat;
			paramsSync.IsSyncStatusNeeded = true;
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// Marks the ambient service context as a synchronization caller for the writes below;
			// it is set back to UI just before returning.
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

			if (deletedFreeGuidancesIds.Any())
			{
				foreach (Guid id in deletedFreeGuidancesIds)
				{
					// Deletions arrive as ids only, so each one is wrapped in a FreeGuidance that
					// carries just that Id. For example, two ids give two stub entities sent in
					// one Deleted batch.
					lstDeletedEntities.Add(new FreeGuidance { Id = id });
				}
				// paramsSync is shared by all three batches and only SyncStatus changes between
				// calls. The order is therefore deletes, then adds, then updates.
				paramsSync.SyncStatus = SyncStatus.Deleted;
				businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(paramsSync, lstDeletedEntities));
			}
			if (lstAddedEntities.Any())
			{
				paramsSync.SyncStatus = SyncStatus.Added;
				businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(paramsSync, lstAddedEntities));
			}
			if (lstUpdatedEntities.Any())
			{
				paramsSync.SyncStatus = SyncStatus.Updated;
				businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(paramsSync, lstUpdatedEntities));
			}

			result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
			// These counts are the sizes of the input lists, not results reported by the writes.
			result.SynchronizedElementsInfos.AddedEntitiesCount = lstAddedEntities.Count;
			result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedFreeGuidancesIds.Count;
			result.SynchronizedElementsInfos.UpdatedEntitiesCount = lstUpdatedEntities.Count;

			ServiceContextPV.Current.CallerKind = ServiceCallerKind.UI;

			return result;
		}
	}
}
