/*
 * Exchanges operations with the synchronisation engine in both directions. LoadData reads added,
 * updated and deleted operations by running the same loader three times, switching the action on
 * the shared static SyncSqlQueryService.CurrentSyncContext between calls, so that context must be
 * set before loading. UpdateData applies incoming changes in a fixed order: deletions, then
 * insertions, then updates, each step skipped once the result stops being a success. It returns
 * counts plus any operations the other side must recreate.
 */
using Lanlavik.Data;
using System;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Sync;
using System.Collections;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Sync;
using System.Linq;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.List.Operation
{
    using Operation = Lanlavik.PV.Common.List.Operation.Operation;

    public class SyncOperationService : SyncServiceBase, ISyncOperationService
    {
        /// <summary>
        /// A phase after a failing one is skipped, and its out parameters stay null.
        /// </summary>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities
            , out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            OperationCollection deletedEntities = null;
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new BusinessResult();

            // Support kinds listed in the sync parameters are excluded from all three phases.
            OperationFilter filter = new OperationFilter()
            {
                SyncFilter = syncContext.Parameters,
                FilterInfoLevels = FilterInfoLevels.InfoSynchros,
                UnitConversionMode = UnitConversionMode.ConvertToDisplayUnit,
                ExcludedSupportKinds= syncContext.Parameters.OperationSupportKinds
            };

            // The loader reads its action from this static context and writes its progress cursors
            // to it, so it must point at syncContext before any load.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Added;
            addedEntities = OperationDalService.LoadOperations(filter, businessResult);
            // Copies the cursor the loader left for this phase back into the returned context.
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;
                updatedEntities = OperationDalService.LoadOperations(filter, businessResult);
                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            }

            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Deleted;
                deletedEntities = OperationDalService.LoadOperations(filter, businessResult);
                // The id sequence is a deferred Select over the loaded collection, evaluated when
                // the caller enumerates it.
                deletedEntityIds = deletedEntities.Select(operation => operation.Id);
                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            return syncContext;
        }

        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities
            , IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult updateDataResult = new UpdateDataResult();
            businessResult = new BusinessResult();

            OperationFilter operationFilter = new OperationFilter
            {
                SyncFilter = syncContext.Parameters,
                FilterInfoLevels = FilterInfoLevels.InfoSynchros,
                UnitConversionMode = UnitConversionMode.ConvertToDisplayUnit
            };

            operationFilter.FilterInfoLevels = FilterInfoLevels.InfoSynchros;

            OperationCollection addedOperations = new OperationCollection(addedEntities.Cast<Operation>().ToList());
            OperationCollection updatedOperations = new OperationCollection(updatedEntities.Cast<Operation>().ToList());
            // Cast and ToList build new lists, so the removals below do not touch the caller's
            // sequences.
            List<Guid> guidsToDelete = deletedEntityIds.Cast<Guid>().ToList();

            List<Guid> existingIdsAdded = null;
            List<Guid> addedOperationIds = addedOperations.Select(motivation => motivation.Id).ToList();

            SyncSqlQueryService.CurrentSyncContext = syncContext;

            if (businessResult.IsSuccess && guidsToDelete.Any())
            {
                BusinessResult deleteResult = new BusinessResult();
                new OperationDalService().DeleteOperations(operationFilter, new List<Guid>(guidsToDelete), deleteResult);

                // Ids reported with UsingError violations are not merged into businessResult, so
                // the sync carries on; instead those operations are reloaded and returned as
                // EntitiesToAdd for the other side to recreate.
                if (deleteResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError) != null
                    && deleteResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                {
                    List<Guid> operationIdsToRecreate = new List<Guid>();
                    foreach (var violation in deleteResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
                    {
                        operationIdsToRecreate.Add((Guid)violation.EntityRefKey["Id"]);
                    }
                    BusinessResult recreateResult = new BusinessResult();
                    // The loading mode is switched to LoadRequested only for this reload and set
                    // back to LoadOptimized right after.
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = PV.Common.Sync.LoadingMode.LoadRequested;
                    SyncFilter syncFilter = syncContext.Parameters;
                    syncFilter.IdsToLoad = operationIdsToRecreate;
                    OperationCollection operationsToCreate = OperationDalService.LoadOperations(new OperationFilter() { FilterInfoLevels = operationFilter.FilterInfoLevels, SyncFilter = syncFilter }, recreateResult);
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.LoadOptimized;
                    businessResult.Merge(recreateResult);

                    // Recreated ids are no longer counted as deleted: deleting {X, Y} with Y
                    // reported leaves DeletedEntitiesCount at 1.
                    guidsToDelete.RemoveAll(item => operationIdsToRecreate.Contains(item));
                    updateDataResult.EntitiesToAdd = operationsToCreate;
                }
                else
                {
                    businessResult.Merge(deleteResult);
                }
            }

            if (businessResult.IsSuccess && addedOperationIds != null && addedOperationIds.Any())
            {
                // Finds which incoming added ids already exist in the Id column of PV.Operation.
                existingIdsAdded = new CommonRuleService().GetExistingIds<Guid>(addedOperationIds, "PV.Operation", "Id", null, businessResult);
            }
            // Such operations are moved to the update list: added {A, B} with B already stored
            // gives one insert (A) and updates for the incoming updates plus B.
            if (existingIdsAdded != null && existingIdsAdded.Any())
            {
                updatedOperations.AddRange(addedOperations.Where(item => existingIdsAdded.Contains(item.Id)));
                addedOperations.RemoveAll(item => existingIdsAdded.Contains(item.Id));
            }

            // Each write step runs only while businessResult is still a success, so a failed
            // insert also skips the updates.
            if (businessResult.IsSuccess && addedOperations.Any())
            {
                new OperationDalService().AddOperations(operationFilter, new OperationCollection(addedOperations), businessResult);
            }

            if (businessResult.IsSuccess && updatedOperations.Any())
            {
                new OperationDalService().UpdateOperations(operationFilter, new OperationCollection(updatedOperations), businessResult);
            }


            // Counts come from the lists after the moves above and are filled in even when a write
            // step failed.
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedOperations.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = guidsToDelete.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedOperations.Count;

            return updateDataResult;
        }
    }
}
