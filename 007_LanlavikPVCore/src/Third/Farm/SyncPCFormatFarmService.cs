/*
 * Converts a synchronisation batch of farm changes into PC-format records through
 * SyncPCFormatService, with one call per change kind: deletions first, then additions, then
 * updates. One parameters object is shared by all three calls, and its SyncStatus is rewritten
 * before each call. Every later step runs only if the merged result is still successful. The sync
 * context and the caller kind are set as ambient state around these calls. The returned counts are
 * the sizes of the input sets, not the number of records written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Third.Farm
{
    public class SyncPCFormatFarmService : SyncServiceBase, ISyncPCFormatFarmService
    {
        #region Methods
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // switchedEntityIds is neither checked nor used here.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult updateDataResult = new UpdateDataResult();

            // Cast throws InvalidCastException if any item is not a Farm.
            FarmCollection farmsToAdd = new FarmCollection(addedEntities.Cast<Common.Third.Farm.Farm>().ToList());
            FarmCollection farmsToUpdate = new FarmCollection(updatedEntities.Cast<Common.Third.Farm.Farm>().ToList());
            FarmCollection farmsToDelete = new FarmCollection();
            List<Guid> deletedIds = deletedEntityIds.Cast<Guid>().ToList();
            PCFormatFromEntityParameters pcFormatFromEntityParameters = new PCFormatFromEntityParameters();
            businessResult = new BusinessResult();
            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();

            #region Service
            
            // Ambient state is set before the service calls so that they run under this sync
            // context and the software caller kind.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Software;

            // This is a direct cast, so Parameters must be a DeviceSyncFilter or an
            // InvalidCastException is thrown.
            DeviceSyncFilter syncParamertersFilter = (DeviceSyncFilter)syncContext.Parameters;

            pcFormatFromEntityParameters.DeviceSyncFilter = syncParamertersFilter;
            pcFormatFromEntityParameters.EntityKind = EntityKind.ThirdPartyFarm;
            pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.Thirds;
            pcFormatFromEntityParameters.SyncDirection = SyncMobilityDirection.ToMobile;
            pcFormatFromEntityParameters.IsSyncStatusNeeded = true;
                        
            // Deletions arrive only as ids, so placeholder Farm objects carrying just the Id are
            // built for the service.
            if (deletedIds.Any())
            {
                foreach (Guid deletedId in deletedIds)
                {
                    farmsToDelete.Add( new Common.Third.Farm.Farm() { Id = deletedId });
                }

                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Deleted;

                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, farmsToDelete));
            }

            // The IsSuccess check means a failed deletion step skips the additions and the
            // updates, and the result keeps the merged errors.
            if (farmsToAdd.Any() && businessResult.IsSuccess)
            {
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Added;

                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, farmsToAdd));
            }

            if (farmsToUpdate.Any() && businessResult.IsSuccess)
            {
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Updated;

                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, farmsToUpdate));
            }

            // The caller kind is reset once all three steps are done.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.None;
            
            #endregion

            // The counts come from the inputs and are reported even if a step failed or was
            // skipped. Example: with 3 added farms and a failed deletion, AddedEntitiesCount is
            // still 3.
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = farmsToAdd.Count();
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = farmsToUpdate.Count();
          
            return updateDataResult;
        }
        #endregion
    }
}
