/*
 * Synchronizes guidance records between the PC-format store and mobile devices. LoadData pulls
 * Guidance entities from the Guidance node, filtered by the device filter in the sync context, and
 * returns them split into added, updated and deleted sets. UpdateData pushes device-side changes
 * to the PC format in the opposite direction, issuing a separate AddPCFormatFromEntities call for
 * each non-empty change set. The type is named through Common.Guidance because the enclosing
 * namespace also ends in Guidance.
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
	public class SyncPCFormatGuidanceService : SyncPCServiceBase, ISyncPCFormatGuidanceService
	{
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			SyncPCFormatService syncPCFormatService = new SyncPCFormatService();
			// syncContext.Parameters must be a DeviceSyncFilter; any other type makes this cast
			// throw.
			DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;

			// Filled by the read but not passed on; callers receive only the entity sets.
			IEnumerable updatedEntityIds = null;
			addedEntities = null;
			updatedEntities = null;
			deletedEntityIds = null;
			businessResult = new BusinessResult();

			// Publishes this session to SyncSqlQueryService before any query runs.
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			// Reads in the PCFormatToMobility direction with Id as the key. Each out set remains
			// null unless GetEntitiesFromPCFormat assigns it.
			businessResult.Merge(syncPCFormatService.GetEntitiesFromPCFormat<Common.Guidance.Guidance, Guid>(EntityKind.Collection, deviceSyncFilter, PCFormatNode.Guidance, ThresholdConcept.Guidance, item => item.Id, SyncMobilityDirection.PCFormatToMobility, "Id", out updatedEntityIds, out addedEntities, out updatedEntities, out deletedEntityIds));

			return syncContext;
		}

		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

			UpdateDataResult result = new UpdateDataResult();
			List<Common.Guidance.Guidance> lstAddedEntities = new List<Common.Guidance.Guidance>(addedEntities.Cast<Common.Guidance.Guidance>());
			List<Common.Guidance.Guidance> lstUpdatedEntities = new List<Common.Guidance.Guidance>(updatedEntities.Cast<Common.Guidance.Guidance>());
			List<Common.Guidance.Guidance> lstDeletedEntities = new List<Common.Guidance.Guidance>();
			// Casting throws if any element is not a Guid, before any write has started.
			List<Guid> deletedGuidancesIds = new List<Guid>(deletedEntityIds.Cast<Guid>());

			PCFormatFromEntityParameters paramsSync = new PCFormatFromEntityParameters();
			DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;
			SyncPCFormatService syncPCFormatService = new SyncPCFormatService();

			businessResult = new BusinessResult();
			paramsSync.DeviceSyncFilter = deviceSyncFilter;
			paramsSync.EntityKind = EntityKind.Collection;
			paramsSync.PCFormatNode = PCFormatNode.Guidance;
			paramsSync.SyncDirection = SyncMobilityDirection.MobilityToPCFormat;
			paramsSync.IsSyncStatusNeeded = true;
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// Writes below run under the Synchronization caller kind, which is switched back to UI
			// once all batches are sent.
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

			if (deletedGuidancesIds.Any())
			{
				foreach (Guid id in deletedGuidancesIds)
				{
					// The PC-format writer takes entities, so each deleted id becomes a Guidance
					// stub with only Id set.
					lstDeletedEntities.Add(new Common.Guidance.Guidance { Id = id });
				}
				// The same paramsSync object is reused. Because SyncStatus is overwritten before
				// each call, the batches must stay sequential: Deleted, then Added, then Updated.
				paramsSync.SyncStatus = SyncStatus.Deleted;
				businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(paramsSync, lstDeletedEntities));
			}
			// An empty set skips its call entirely, so an update with no changes makes no write
			// calls.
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
			result.SynchronizedElementsInfos.AddedEntitiesCount = lstAddedEntities.Count;
			// Taken from the id list, so three deleted ids report three whatever the write
			// returned.
			result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedGuidancesIds.Count;
			result.SynchronizedElementsInfos.UpdatedEntitiesCount = lstUpdatedEntities.Count;

			ServiceContextPV.Current.CallerKind = ServiceCallerKind.UI;

			return result;
		}
	}
}
