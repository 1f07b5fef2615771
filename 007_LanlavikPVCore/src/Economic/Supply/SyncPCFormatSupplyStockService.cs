/*
 * Writes supply stock changes from a sync call into the PC-format store. Added and updated
 * entities are passed on as they are. Deleted ids are wrapped into bare SupplyStock objects
 * carrying only the Id. Each batch goes through SyncPCFormatService.AddPCFormatFromEntities with
 * its matching SyncStatus. One parameters object is reused for the three batches, and only its
 * SyncStatus changes between them. The method sets the shared sync context and the Sync caller
 * kind before any write. On success it resets the caller kind to Unknown and reports counts taken
 * from the input lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Economic.Supply
{
    public class SyncPCFormatSupplyStockService : SyncPCServiceBase, ISyncPCFormatSupplyStockService
    {
        public override UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities, System.Collections.IEnumerable updatedEntities, System.Collections.IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // Null collections are rejected up front; an empty collection is accepted and simply
            // skips its batch.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            // Parameters is cast directly, so a context whose Parameters is not a DeviceSyncFilter
            // throws InvalidCastException here.
            var deviceFilter = (DeviceSyncFilter)syncContext.Parameters;
            var updateDataResult = new UpdateDataResult();
            var syncPCFormatService = new Mobility.SyncPCFormatService();
            businessResult = new BusinessResult();
            var addedData = new List<SupplyStock>(addedEntities.Cast<SupplyStock>());
            var updatedData = new List<SupplyStock>(updatedEntities.Cast<SupplyStock>());
            var deletedData = new List<SupplyStock>();
            var deletedDataId = new List<Guid>(deletedEntityIds.Cast<Guid>());

            var parameters = new PCFormatFromEntityParameters();

            // These ambient settings are put in place before the first write, so every
            // AddPCFormatFromEntities call below runs under this sync context and the Sync caller
            // kind.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;
            parameters.DeviceSyncFilter = deviceFilter;
            parameters.EntityKind = EntityKind.List;
            parameters.PCFormatNode = PCFormatNode.SyncSupplyStock;
            parameters.SyncDirection = SyncMobilityDirection.PC;
            parameters.IsSyncStatusNeeded = false;

            // Each batch runs only while the merged result is still successful. Once a batch
            // fails, the next check returns null, so later batches, the counts and the caller-kind
            // reset are skipped.
            if (businessResult.IsSuccess == true)
            {
                if (addedData.Any() == true)
                {
                    parameters.SyncStatus = SyncStatus.Added;
                    businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(parameters, addedData));
                }
            }
            else
            {
                return null;
            }

            if (businessResult.IsSuccess == true)
            {
                if (updatedData.Any() == true)
                {
                    parameters.SyncStatus = SyncStatus.Updated;
                    businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(parameters, updatedData));
                }
            }
            else
            {
                return null;
            }

            if (businessResult.IsSuccess == true)
            {
                if (deletedDataId?.Any() == true)
                {
                        foreach (var id in deletedDataId)
                        {
                            // Deletions arrive as ids only, so each is wrapped in an otherwise
                            // empty SupplyStock to fit the entity-based writer.
                            deletedData.Add(new SupplyStock { Id = id });
                        }

                        parameters.SyncStatus = SyncStatus.Deleted;
                        businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(parameters, deletedData));
                }
            }
            else
            {
                return null;
            }

            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts reflect the input sizes, not the number of writes that succeeded; for
            // example, 3 added, 0 updated and 2 deleted ids give 3, 0 and 2.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedData.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedData.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedDataId.Count;

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Unknown;
            return updateDataResult;
        }
    }
}
