/*
 * Synchronizes reference lines between the PC-format store and mobile devices, but only lines that
 * stand alone rather than belonging to a guidance. LoadData reads the ReferenceLine node for the
 * device filter and then keeps only added and updated lines whose GuidanceId is null. UpdateData
 * mirrors this on the way out, dropping added and updated lines that have a GuidanceId before
 * writing each non-empty batch with its sync status. Deleted ids are passed through unfiltered in
 * both directions.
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
	public class SyncPCFormatReferenceLineService : SyncPCServiceBase, ISyncPCFormatReferenceLineService
	{
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			SyncPCFormatService syncPCFormatService = new SyncPCFormatService();
			// Throws on the cast unless syncContext.Parameters is a DeviceSyncFilter.
			DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;

			// The reader's updated-id output is not forwarded to the caller.
			IEnumerable updatedEntityIds = null;
			addedEntities = null;
			updatedEntities = null;
			deletedEntityIds = null;
			businessResult = new BusinessResult();

			SyncSqlQueryService.CurrentSyncContext = syncContext;

			// Returns every reference line in the node, including those tied to a guidance; the
			// filtering below narrows that set.
			businessResult.Merge(syncPCFormatService.GetEntitiesFromPCFormat<ReferenceLine, Guid>(EntityKind.Collection, deviceSyncFilter, PCFormatNode.ReferenceLine, ThresholdConcept.ReferenceLine, referenceLine => referenceLine.Id, SyncMobilityDirection.PCFormatToMobility, "Id", out updatedEntityIds, out addedEntities, out updatedEntities, out deletedEntityIds));

			if (addedEntities != null)
			{
				// Keeps only lines with a null GuidanceId. For example, four added lines with one
				// linked to a guidance leave three. ToList materializes the result, so it is not
				// re-evaluated later.
				addedEntities = addedEntities.Cast<ReferenceLine>().Where(item => item.GuidanceId == null).ToList();
			}
			if (updatedEntities != null)
			{
				updatedEntities = updatedEntities.Cast<ReferenceLine>().Where(item => item.GuidanceId == null).ToList();
			}
			if (deletedEntityIds != null)
			{
				// Deleted ids are not filtered by guidance; this only materializes them as a list.
				deletedEntityIds = deletedEntityIds.Cast<Guid>().ToList();
			}

			return syncContext;
		}

		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

			UpdateDataResult result = new UpdateDataResult();
			List<ReferenceLine> lstAddedEntities = new List<ReferenceLine>(addedEntities.Cast<ReferenceLine>());
			List<ReferenceLine> lstUpdatedEntities = new List<ReferenceLine>(updatedEntities.Cast<ReferenceLine>());
			List<ReferenceLine> lstDeletedEntities = new List<ReferenceLine>();
			List<Guid> deletedReferenceLinesIds = new List<Guid>(deletedEntityIds.Cast<Guid>());

			PCFormatFromEntityParameters paramsSync = new PCFormatFromEntityParameters();
			SyncPCFormatService syncPCFormatService = new SyncPCFormatService();

			DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;

			businessResult = new BusinessResult();
			paramsSync.DeviceSyncFilter = deviceSyncFilter;
			paramsSync.EntityKind = EntityKind.Collection;
			paramsSync.PCFormatNode = PCFormatNode.ReferenceLine;
			paramsSync.SyncDirection = SyncMobilityDirection.MobilityToPCFormat;
			paramsSync.IsSyncStatusNeeded = true;
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// Writes run under the Synchronization caller kind until it is reset to UI at the end.
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;
			if (deletedReferenceLinesIds.Any())
			{
				foreach (Guid id in deletedReferenceLinesIds)
				{
					// Each deleted id becomes a ReferenceLine stub holding only its Id, because
					// the writer expects entities.
					lstDeletedEntities.Add(new ReferenceLine { Id = id });
				}
				paramsSync.SyncStatus = SyncStatus.Deleted;
				businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(paramsSync, lstDeletedEntities));
			}
			// The emptiness check runs before filtering. If every added line has a GuidanceId, the
			// write is still called, with an empty list.
			if (lstAddedEntities.Any())
			{
				paramsSync.SyncStatus = SyncStatus.Added;
				// Drops lines for which GuidHelper.IsNullOrEmpty(GuidanceId) is false, so lines
				// linked to a guidance are not written here.
				lstAddedEntities.RemoveAll(x => !GuidHelper.IsNullOrEmpty(x.GuidanceId));
				businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(paramsSync, lstAddedEntities));
			}
			if (lstUpdatedEntities.Any())
			{
				paramsSync.SyncStatus = SyncStatus.Updated;
				lstUpdatedEntities.RemoveAll(x => !GuidHelper.IsNullOrEmpty(x.GuidanceId));
				businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(paramsSync, lstUpdatedEntities));
			}

			result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
			// Counted after RemoveAll, so five added lines with two linked to a guidance report
			// three. Deleted count is the raw number of ids.
			result.SynchronizedElementsInfos.AddedEntitiesCount = lstAddedEntities.Count;
			result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedReferenceLinesIds.Count;
			result.SynchronizedElementsInfos.UpdatedEntitiesCount = lstUpdatedEntities.Count;

			ServiceContextPV.Current.CallerKind = ServiceCallerKind.UI;

			return result;
		}
	}
}
