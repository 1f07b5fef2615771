/*
 * Synchronises cultural practice aspects. LoadData reads the added and then the updated aspects
 * through CulturalPracticeAspectDalService, and deletions are never loaded. UpdateData turns
 * incoming "added" aspects whose cultural practice already has an aspect row into updates, writes
 * the updates and then the adds. Both methods first set SyncSqlQueryService.CurrentSyncContext to
 * the given context, and they set its SyncAction before each load. UpdateData reports its outcome
 * only through businessResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Service de synchronisation des aspects des pratiques culturales
    /// </summary>
    public class SyncCulturalPracticeAspectService :
        SyncServiceBase,
        ISyncCulturalPracticeAspectService
    {
        /// <summary>
        /// Charge des données à synchroniser de façon dépendante des données à charger.
        /// </summary>
        /// <param name="syncContext">Le contexte de synchronisation.</param>
        /// <param name="addedEntities">Les entités à ajouter.</param>
        /// <param name="updatedEntities">Les entités à modifier.</param>
        /// <param name="deletedEntityIds">Les entités à supprimer.</param>
        /// <param name="businessResult">Le résultat.</param>
        /// <returns>Le contexte de synchronisation à jour.</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            // The out parameters start as empty lists, so a skipped branch still gives the caller
            // empty collections rather than null.
            addedEntities = (IEnumerable)new List<CulturalPracticeAspect>();
            updatedEntities = (IEnumerable)new List<CulturalPracticeAspect>();
            deletedEntityIds = (IEnumerable)new List<Guid>();
            businessResult = new BusinessResult();
            // The same filter serves both loads. What tells the add load from the update load is
            // the SyncAction set on the shared context just before each call.
            FilterBase filter = new FilterBase {
                FilterInfoLevels = FilterInfoLevels.Detail,
                SyncFilter = syncContext.Parameters
            };
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // Added rows are loaded only when the context carries a LastAddedEntityId.
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
                var addedEntitiesResult = CulturalPracticeAspectDalService.Load(filter);
                addedEntities = addedEntitiesResult.Value;
                businessResult.Merge(addedEntitiesResult);
            }
            // The update load is skipped once the add load has failed, and updatedEntities then
            // stays empty.
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                var updatedEntitiesResult = CulturalPracticeAspectDalService.Load(filter);
                updatedEntities = updatedEntitiesResult.Value;
                businessResult.Merge(updatedEntitiesResult);
            }
            // Deleted aspects are not synchronised here: deletedEntityIds stays empty and the
            // returned context has LastDeletedEntityId cleared.
            syncContext.LastDeletedEntityId = null;
            return syncContext;
        }

        /// <summary>
        /// Met à jour les données à synchroniser de façon dépendante des données à charger.
        /// </summary>
        /// <param name="syncContext">Le contexte de synchronisation.</param>
        /// <param name="addedEntities">Les entités à ajouter.</param>
        /// <param name="updatedEntities">Les entités à modifier.</param>
        /// <param name="deletedEntityIds">Les entités à supprimer.</param>
        /// <param name="switchedEntityIds">Les ids switchés.</param>
        /// <param name="businessResult">Le résultat de la mise à jour.</param>
        /// <returns>Le résultat de la mise à jour.</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");
            UpdateDataResult result = new UpdateDataResult();
            // The items are copied into mutable lists because entries are moved from the added
            // list to the updated list below.
            List<CulturalPracticeAspect> addedCulturalPractices = new List<CulturalPracticeAspect>((IEnumerable<CulturalPracticeAspect>)addedEntities.Cast<CulturalPracticeAspect>().ToList());
            List<CulturalPracticeAspect> updatedEntitiesList = new List<CulturalPracticeAspect>((IEnumerable<CulturalPracticeAspect>)updatedEntities.Cast<CulturalPracticeAspect>().ToList());
            businessResult = new BusinessResult();
            // Update and Add both get a Detail-level filter whose IdsToLoad list is empty.
            FilterBase dalFilter = new FilterBase {
                FilterInfoLevels = FilterInfoLevels.Detail,
                SyncFilter = new Lanlavik.PV.Common.BusinessFilter.SyncFilter {
                    IdsToLoad = new List<Guid>()
                }
            };
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // The caller kind is switched to Internal on the current service context and is not
            // restored when the method returns.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Internal;
            // businessResult is new at this point, so the guard depends only on whether any
            // aspects were added.
            if (!businessResult.HasViolations() && addedCulturalPractices.Any<CulturalPracticeAspect>())
            {
                var dalResult = new BusinessResult();
                // Looks up which of the added CulturalPracticeIds already have a row in
                // PV.CulturalPractice_Aspect, with no connection passed in. Errors from the lookup
                // are merged into businessResult on the next line.
                List<int> addedAspectExisting = (new CommonRuleService()).GetExistingIds<int>(addedCulturalPractices.Select<CulturalPracticeAspect, int>((Func<CulturalPracticeAspect, int>)(item => item.CulturalPracticeId)).ToList<int>(), "PV.CulturalPractice_Aspect", "CulturalPracticeId", null, dalResult);
                businessResult.Merge(dalResult);
                if (!businessResult.HasViolations() && addedAspectExisting != null && addedAspectExisting.Any<int>())
                {
                    // For example, with added aspects for cultural practices 5 and 8 and only 5
                    // already stored, the aspect for 5 moves to the update list and the aspect for
                    // 8 stays to be inserted.
                    updatedEntitiesList.AddRange(addedCulturalPractices.Where<CulturalPracticeAspect>((Func<CulturalPracticeAspect, bool>)(item => addedAspectExisting.Contains(item.CulturalPracticeId))));
                    addedCulturalPractices.RemoveAll((Predicate<CulturalPracticeAspect>)(item => addedAspectExisting.Contains(item.CulturalPracticeId)));
                }
            }
            // Updates run before inserts. A violation from the update stops the insert.
            if (!businessResult.HasViolations() && updatedEntitiesList.Any<CulturalPracticeAspect>())
            {
                var dalResult = CulturalPracticeAspectDalService.Update(updatedEntitiesList, dalFilter);
                businessResult.Merge(dalResult);
            }
            if (!businessResult.HasViolations() && addedCulturalPractices.Any<CulturalPracticeAspect>())
            {
                var dalResult = CulturalPracticeAspectDalService.Add(addedCulturalPractices, dalFilter);
                businessResult.Merge(dalResult);
            }
            // The result goes back with no counts filled in. Success or failure is shown only by
            // businessResult.
            return result;
        }
    }
}
