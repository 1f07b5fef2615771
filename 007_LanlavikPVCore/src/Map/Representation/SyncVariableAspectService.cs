/*
 * Carries variable aspects through synchronization using VariableAspectDalService. LoadData stores
 * the sync context on SyncSqlQueryService and loads the added rows, then the updated rows, with
 * one sync filter, switching the context's SyncAction before each load. UpdateData turns incoming
 * adds whose variable already has a row in PV.LegendVariable_DefaultAspect into updates. It then
 * runs the updates and then the adds, each step only while no violation has been recorded.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// SyncService des V3 variables.
    /// </summary>
    public class SyncVariableAspectService : SyncServiceBase, ISyncVariableAspectService
    {
        #region ISyncVariableAspectService Members

        /// <exception cref="NullParameterException">syncContext is null.</exception>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Contrôle des paramètres.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // Initialisation des paramètres résultat.
            addedEntities = new VariableAspectCollection();
            // All out values are assigned up front, so the caller gets empty collections for any
            // load that is skipped; deletedEntityIds is never filled and always comes back empty.
            updatedEntities = new VariableAspectCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            BusinessResult categoryBusinessResult = null;
            var dalService = new VariableAspectDalService();
            var filter = new VariableAspectFilter()
            {
                FilterInfoLevels = FilterInfoLevels.WithSyncFilter,
                SyncFilter = syncContext.Parameters
            };

            // Stored on the shared SyncSqlQueryService before any load; the same filter serves
            // both loads, and only the SyncAction set on this context differs between them.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // A null LastAddedEntityId means no add load is made.
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.AddSyncEntity;
                categoryBusinessResult = new BusinessResult();
                addedEntities = dalService.LoadVariableAspects(filter, null, categoryBusinessResult);
                businessResult.Merge(categoryBusinessResult);
            }

            // A failure in the add load also skips the update load.
            if (businessResult.IsSuccess)
            {
                if (SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.UpdateSyncEntity;
                    categoryBusinessResult = new BusinessResult();
                    updatedEntities = dalService.LoadVariableAspects(filter, null, categoryBusinessResult);
                    businessResult.Merge(categoryBusinessResult);
                }
            }

            // Deletions are not loaded here, and the marker is cleared on the context that is
            // returned.
            syncContext.LastDeletedEntityId = null;

            return syncContext;
        }

        /// <exception cref="NullParameterException">syncContext is null.</exception>
        /// <exception cref="NullParameterException">addedEntities is null.</exception>
        /// <exception cref="NullParameterException">updatedEntities is null.</exception>
        /// <exception cref="NullParameterException">deletedEntityIds is null.</exception>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // Contrôle des paramètres.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            // Initialisation des paramètres résultat.
            var result = new UpdateDataResult();
            businessResult = new BusinessResult();

            BusinessResult catBusinessResult;
            var dalService = new VariableAspectDalService();
            // Cast throws InvalidCastException if an entity is not a VariableAspect; ToList builds
            // a new list, so moving items below does not touch the caller's sequences.
            var addedVariableAspects = new VariableAspectCollection(addedEntities.Cast<VariableAspect>().ToList());
            var updatedVariableAspects = new VariableAspectCollection(updatedEntities.Cast<VariableAspect>().ToList());

            // Sync mode with an empty IdsToLoad list is passed to both DAL calls below.
            var filter = new VariableAspectFilter()
            {
                FilterInfoLevels = FilterInfoLevels.WithSyncFilter,
                SyncFilter = new Lanlavik.PV.Common.BusinessFilter.SyncFilter() { IdsToLoad = new List<System.Guid>() },

            };
            SyncSqlQueryService.CurrentSyncContext = syncContext;


            // Set on the current service context before any DAL call below.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;


            if (!businessResult.HasViolations() && addedVariableAspects.IsNotNullOrEmpty())
            {
                // Vérification de l'unicité de la clé des <see cref="VariableAspectCollection"/> à ajouter.
                catBusinessResult = new BusinessResult();

                // Example: adds for variables A, B and C where only B already has a row in
                // PV.LegendVariable_DefaultAspect; B goes to the updates, and A and C stay as
                // adds.
                var addedVariableAspectExistingIds = new CommonRuleService().GetExistingIds(addedVariableAspects.Select(item => item.VariableId).ToList(), @"PV.LegendVariable_DefaultAspect", @"LegendVariableId", null, catBusinessResult);

                businessResult.Merge(catBusinessResult);

                if (!businessResult.HasViolations() && (addedVariableAspectExistingIds != null) && addedVariableAspectExistingIds.Any())
                {
                    // AddRange must run before RemoveAll; in the other order the existing items
                    // would be lost instead of moved.
                    updatedVariableAspects.AddRange(addedVariableAspects.Where(item => addedVariableAspectExistingIds.Contains(item.VariableId)));
                    addedVariableAspects.RemoveAll(item => addedVariableAspectExistingIds.Contains(item.VariableId));
                }
            }

            // Updates run before adds, and each step runs only if no earlier step recorded a
            // violation.
            if (!businessResult.HasViolations() && updatedVariableAspects.Any())
            {
                catBusinessResult = new BusinessResult();
                dalService.UpdateVariableAspects(updatedVariableAspects, filter, catBusinessResult);
                businessResult.Merge(catBusinessResult);
            }

            if (!businessResult.HasViolations() && addedVariableAspects.Any())
            {
                catBusinessResult = new BusinessResult();
                dalService.AddVariableAspects(addedVariableAspects, filter, catBusinessResult);
                businessResult.Merge(catBusinessResult);
            }
            // result is returned as created; outcomes travel in businessResult.
            return result;
        }
        #endregion
    }
}
