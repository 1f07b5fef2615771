/*
 * Turns a batch of burying-delay changes into PC-format sync records bound for the mobile device.
 * Delete, add and update each get one call to the shared PC-format sync service when non-empty.
 * The call uses a single parameter object whose SyncStatus is switched before each call. The sync
 * context and the caller kind are set as ambient state for the run, and the caller kind is cleared
 * again before the counts are returned.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PvSyncService = Lanlavik.PV.Core.Mobility.SyncPCFormatService;

namespace Lanlavik.PV.Core.List.Burrying
{
	public class SyncPCFormatBurryingDelayService : SyncPCServiceBase, ISyncPCFormatBurryingDelayService
	{
		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out Lanlavik.Data.BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

			var updateDataResult = new UpdateDataResult();

			// Cast throws InvalidCastException if any element is not a BurryingDelay, so callers
			// must pass only that type; copying into lists also lets Any and Count run without
			// re-enumerating the sources.
			var lstAddedEntities = new List<BurryingDelay>(addedEntities.Cast<BurryingDelay>());
			var lstUpdatedEntities = new List<BurryingDelay>(updatedEntities.Cast<BurryingDelay>());
			var lstDeletedEntities = new List<BurryingDelay>();
			var lstDeletedEntityIds = new List<Guid>(deletedEntityIds.Cast<Guid>());
			PCFormatFromEntityParameters pcFormatParameters = new PCFormatFromEntityParameters();
			// The context parameters must be a DeviceSyncFilter; any other type makes this cast
			// throw.
			DeviceSyncFilter syncFilter = (DeviceSyncFilter)syncContext.Parameters;
			var syncService = new PvSyncService();
			businessResult = new Lanlavik.Data.BusinessResult();

			// Ambient state is set before any AddPCFormatFromEntities call so that those calls run
			// under this sync context and caller kind.
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			Common.ServiceContextPV.Current.CallerKind = Common.ServiceCallerKind.ServerSynchronization;

			pcFormatParameters.DeviceSyncFilter = syncFilter;
			pcFormatParameters.EntityKind = EntityKind.Entity;
			pcFormatParameters.PCFormatNode = PCFormatNode.BurryingDelay;
			pcFormatParameters.SyncDirection = SyncMobilityDirection.ToMobile;
			pcFormatParameters.IsSyncStatusNeeded = true;

			// Suppression.
			if (lstDeletedEntityIds.Any())
			{
				foreach (var entityId in lstDeletedEntityIds)
				{
					// Only ids arrive for deletions, so stub entities carrying just the Id are
					// built to fit the entity-based sync call.
					lstDeletedEntities.Add(new BurryingDelay() { Id = entityId });
				}

				// The same parameter object is reused for all three passes, so SyncStatus must be
				// set right before each call or the records would carry the previous status.
				pcFormatParameters.SyncStatus = SyncStatus.Deleted;
				businessResult.Merge(syncService.AddPCFormatFromEntities(pcFormatParameters, lstDeletedEntities));
			}

			// Ajout.
			if (lstAddedEntities.Any())
			{
				pcFormatParameters.SyncStatus = SyncStatus.New;
				businessResult.Merge(syncService.AddPCFormatFromEntities(pcFormatParameters, lstAddedEntities));
			}

			// Modification.
			if (lstUpdatedEntities.Any())
			{
				pcFormatParameters.SyncStatus = SyncStatus.Modified;
				businessResult.Merge(syncService.AddPCFormatFromEntities(pcFormatParameters, lstUpdatedEntities));
			}

			updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
			updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = lstAddedEntities.Count;
			// Deletions are counted from the received ids; for example 3 deleted ids, 2 added and
			// 0 updated give counts 2/3/0 and only two sync calls, since empty lists are skipped.
			updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = lstDeletedEntityIds.Count;
			updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = lstUpdatedEntities.Count;

			Common.ServiceContextPV.Current.CallerKind = Common.ServiceCallerKind.None;
			return updateDataResult;
		}
	}
}
