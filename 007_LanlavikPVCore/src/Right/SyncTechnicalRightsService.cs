/*
 * Reads and applies synchronisation of technical rights stored in PV.TechnicalRights. LoadData
 * sets SyncAction on the shared SyncSqlQueryService.CurrentSyncContext to Add, Update and then
 * Delete, calling TechnicalRightDalService.LoadTechnicalRights with one filter each time and
 * copying back the Last...EntityId markers. Each load returns
 * BusinessResult<TechnicalRightCollection>, whose Value becomes the output set and whose
 * violations are merged into the method's result. UpdateData deletes, moves adds whose ids already
 * exist to updates, updates, then adds, skipping later steps after any violation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using BusinessFilter = Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// The sync technical rights service.
    /// </summary>
    public class SyncTechnicalRightsService : SyncServiceBase, ISyncTechnicalRightsService
    {
        #region Methods

        #region SyncService
        /// <summary>
        /// Loads sync data.
        /// </summary>
        /// <param name="syncContext">The sync context.</param>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>The sync context.</returns>
        [DebuggerNonUserCode]
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            TechnicalRightCollection deletedTechnicalRights = null;

            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new Lanlavik.Data.BusinessResult();
            // One local result is reused for the three loads; each is merged before the next
            // check, so a violation in one stage stops the following ones.
            BusinessResult<TechnicalRightCollection> localBusinessResult;

            TechnicalRightFilter filter = new TechnicalRightFilter();
            filter.SyncFilter = syncContext.Parameters;
            filter.FilterInfoLevels = BusinessFilter.FilterInfoLevels.IdsOnly;

            // LoadTechnicalRights takes only the filter, so SyncAction on this shared context is
            // what makes the three identical calls return added, updated and deleted rights.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            #region new
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
            localBusinessResult = TechnicalRightDalService.LoadTechnicalRights(filter);
            // Value is taken before the merge, so addedEntities is set even when that load
            // reported a violation.
            addedEntities = localBusinessResult.Value;
            businessResult.Merge(localBusinessResult);
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;
            #endregion new

            // Mise à jour des entités, uniquement si il n'y pas d'erreur de chargement des ajouts.
            if (!businessResult.HasViolations())
            {
                // Reached only when the merged add result left no violation; otherwise
                // updatedEntities and deletedEntityIds stay null.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                localBusinessResult = TechnicalRightDalService.LoadTechnicalRights(filter);
                updatedEntities = localBusinessResult.Value;
                businessResult.Merge(localBusinessResult);
                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            }

            // Suppression des entités, uniquement si il n'y pas d'erreur de chargement des ajouts et mises à jour.
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                localBusinessResult = TechnicalRightDalService.LoadTechnicalRights(filter);
                deletedTechnicalRights = localBusinessResult.Value;
                businessResult.Merge(localBusinessResult);

                // The projection is deferred and reads deletedTechnicalRights when the caller
                // enumerates it, even if this last load added violations.
                deletedEntityIds = deletedTechnicalRights.Select(technicalRight => technicalRight.Id);
                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            return syncContext;
        }

        /// <summary>
        /// Updates sync data and returns id switches.
        /// </summary>
        /// <param name="syncContext">The sync context.</param>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="switchedEntityIds">The switched entity ids.</param>
        /// <param name="businessResult">The business result.</param>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, System.Collections.Generic.Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new Lanlavik.Data.BusinessResult();
            var updateDataResult = new UpdateDataResult();

            // The two collections are mutable because the existing-id filter below moves items
            // from the add set to the update set.
            var technicalRightsToAdd = new TechnicalRightCollection(addedEntities.Cast<TechnicalRight>());
            var technicalRightsToUpdate = new TechnicalRightCollection(updatedEntities.Cast<TechnicalRight>());
            var technicalRightsIdsToDelete = deletedEntityIds.Cast<Guid>();

            var filter = new TechnicalRightFilter() { FilterInfoLevels = BusinessFilter.FilterInfoLevels.IdsOnly };

            var commonRuleService = new CommonRuleService();

            //use this context variable for sql queries
            SyncSqlQueryService.CurrentSyncContext = syncContext;
         
            // Deletion and the existing-id lookup write straight into businessResult, while the
            // update and add calls return results that are merged.
            if (technicalRightsIdsToDelete.Any())
            {
                // Suppression
                TechnicalRightDalService.DeleteTechnicalRights(new System.Collections.Generic.List<System.Guid>(technicalRightsIdsToDelete), filter, null, businessResult);
            }

            // Filtrage des ajouts d'identifiants déjà existants.
            if (!businessResult.HasViolations() && technicalRightsToAdd.Any())
            {
                // Example: adds T1 and T2 with T1 already in PV.TechnicalRights, so T1 joins the
                // update set and T2 stays to be added. Deletes ran first, so a right deleted in
                // this same batch is not counted as existing.
                var existingTechnicalRightIds = commonRuleService.GetExistingIds(new System.Collections.Generic.List<System.Guid>(technicalRightsToAdd.Select(technicalRight => technicalRight.Id)), "PV.TechnicalRights", "Id", null, businessResult);

                if (existingTechnicalRightIds != null && existingTechnicalRightIds.Any() )
                {
                    // AddRange must precede RemoveAll, which drops the same rights from the add
                    // set.
                    technicalRightsToUpdate.AddRange(technicalRightsToAdd.Where(technicalRight => existingTechnicalRightIds.Contains(technicalRight.Id)));
                    technicalRightsToAdd.RemoveAll(technicalRight => existingTechnicalRightIds.Contains(technicalRight.Id));
                }
            }

            // Runs only when deletion and the lookup left no violation; its returned result is
            // merged so the add step can see it.
            if (!businessResult.HasViolations() && technicalRightsToUpdate.Any())
            {

                businessResult.Merge(TechnicalRightDalService.UpdateTechnicalRights(new TechnicalRightCollection(technicalRightsToUpdate), filter, null));
            }

            if (!businessResult.HasViolations() && technicalRightsToAdd.Any())
            {
                // Adds go last and hold only ids not found in the table.
                businessResult.Merge(TechnicalRightDalService.AddTechnicalRights(new TechnicalRightCollection(technicalRightsToAdd), filter, null));
            }

            return updateDataResult;
        }
        #endregion
        #endregion Methods
    }
}
