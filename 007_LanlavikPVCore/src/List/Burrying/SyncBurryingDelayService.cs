/*
 * Synchronizes burying delays between offline clients and the server in both directions. LoadData
 * pulls server changes in three passes (added, updated, deleted) through one
 * BurryingDelayDalService, switching SyncAction on the shared
 * SyncSqlQueryService.CurrentSyncContext before each pass and copying the resulting last-entity
 * ids back onto the sync context. UpdateData applies client changes in a fixed order: deletes
 * first, then adds, then updates, with each later step gated on businessResult still being
 * successful. Deletes refused because a row is still in use are reloaded and returned as entities
 * to add, and client rows sent as new whose ids already exist are turned into updates.
 */
using System.Collections;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;


namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Service de synchro offline des délais d'enfouissement
    /// </summary>
    internal class SyncBurryingDelayService : SyncServiceBase, ISyncBurryingDelayService
    {
        #region methodes

        /// <summary>
        /// On charge les délais d'enfouissement sur le serveur
        /// </summary>
        /// <param name="syncContext">Contexte de syncro offline</param>
        /// <param name="addedEntities">Entités à ajouter</param>
        /// <param name="updatedEntities">Entités à modifier</param>
        /// <param name="deletedEntityIds">Entités à supprimer</param>
        /// <param name="businessResult">Résultats de la méthode</param>
        /// <returns>Contexte de synchro retourné</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // On vérifie les paramètres
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // Only the deleted pass uses this, to project the loaded rows to their ids.
            BurryingDelayCollection burryingDelayCollection = null;

            // All three outputs start null and stay null for any pass skipped because an earlier
            // pass recorded a violation, so callers must handle null lists.
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new BusinessResult();

            // Création du filtre
            BurryingDelayFilter filter = new BurryingDelayFilter()
            {
                SyncFilter = syncContext.Parameters,
                FilterInfoLevels = FilterInfoLevels.CompleteInfo,
            };

            BurryingDelayDalService dalBS = new BurryingDelayDalService();
            // The DAL takes the sync state from SyncSqlQueryService.CurrentSyncContext rather than
            // from the filter, so this assignment must come before every LoadBurryingDelays call
            // below.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // On récupère les entités à ajouter
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.KeepAdded;
            // With SyncAction set to KeepAdded the same load call returns the added rows; the last
            // added id is then copied back onto syncContext so the caller receives it.
            addedEntities = dalBS.LoadBurryingDelays(filter, businessResult);
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

            // On récupère les entités à modifier
            if (!businessResult.HasViolations())
            {
                // Runs only if the added pass produced no violation, because all passes share one
                // businessResult.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.KeepUpdated;
                updatedEntities = dalBS.LoadBurryingDelays(filter, businessResult);
                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            }

            // On récupère les entités à supprimer
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.KeepDeleted; 
                burryingDelayCollection = dalBS.LoadBurryingDelays(filter, businessResult);
                // Select is deferred, so the ids are projected only when the caller enumerates
                // deletedEntityIds.
                deletedEntityIds = burryingDelayCollection.Select(burryingDelay => burryingDelay.Id);
                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            // Returning the context hands the three last-entity ids back to the caller.
            return syncContext;
        }

        /// <summary>
        /// On met à jour les délais d'enfouissement sur le serveur
        /// </summary>
        /// <param name="syncContext">Contexte de synchro offline</param>
        /// <param name="addedEntities">Entités à ajouter</param>
        /// <param name="updatedEntities">Entités à modifier</param>
        /// <param name="deletedEntityIds">Entités à supprimer</param>
        /// <param name="switchedEntityIds">Ids switchés</param>
        /// <param name="businessResult">Résultats de la méthode</param>
        /// <returns>Résultat de la synchro</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, System.Collections.Generic.Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // On vérifie les paramètres
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult res = new UpdateDataResult();
            businessResult = new BusinessResult();

            // Création du filtre
            BurryingDelayFilter filter = new BurryingDelayFilter()
            {
                SyncFilter = syncContext.Parameters,
                FilterInfoLevels = FilterInfoLevels.CompleteInfo,
            };

            // The untyped inputs are copied into typed lists that later steps edit; Cast throws
            // InvalidCastException if an element is not a BurryingDelay, and deleted ids must be
            // boxed Guids.
            BurryingDelayCollection addedBurryingDelays = new BurryingDelayCollection(addedEntities.Cast<BurryingDelay>().ToList());
            BurryingDelayCollection updatedBurryingDelays = new BurryingDelayCollection(updatedEntities.Cast<BurryingDelay>().ToList());
            var tmpDeletedBurryingDelays = deletedEntityIds.Cast<System.Guid>().ToList();
            System.Collections.Generic.List<System.Guid> addedBurryingDelayIds = null;
            System.Collections.Generic.List<System.Guid> existingIdsAdded = null;

            // Récuération des id des délai d'enfouissements ajoutés
            addedBurryingDelayIds = addedBurryingDelays.Select(burryingDelay => burryingDelay.Id).ToList();

            // This instance is first handed to the existing-id lookup, then replaced by a fresh
            // one before each add and update call.
            BusinessResult tmpBusinessResult = new BusinessResult();
            BurryingDelayDalService dalBS = new BurryingDelayDalService();
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            #region delete

            // Deletion runs before adds and updates, so ids the server refuses to delete can be
            // sent back to the client in the same result.
            if (businessResult.IsSuccess && tmpDeletedBurryingDelays.Any())
            {
                // Suppression des délais d'enfouissement en fonction des ids des délais d'enfouissements à supprimer
                BusinessResult businessResultBurryingDelaysDelete = new BusinessResult();
                dalBS.DeleteBurryingDelays(filter, tmpDeletedBurryingDelays, businessResultBurryingDelaysDelete);

                // A UsingError violation means a row is still referenced and was not deleted; in
                // that branch the delete result is not merged into businessResult, so the sync
                // continues and the refused rows are restored on the client instead.
                if (businessResultBurryingDelaysDelete.AllViolations(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.UsingError) != null && businessResultBurryingDelaysDelete.AllViolations(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.UsingError).Any())
                {
                    System.Collections.Generic.List<System.Guid> burryingDelayIdsToRecreate = new System.Collections.Generic.List<System.Guid>();
                    foreach (Lanlavik.Data.Internal.BusinessViolation violation in businessResultBurryingDelaysDelete.AllViolations(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.UsingError))
                    {
                        // Each violation carries the refused row's key under "Id"; the unboxing
                        // cast requires that value to be a Guid.
                        burryingDelayIdsToRecreate.Add((System.Guid)violation.EntityRefKey["Id"]);
                    }

                    BusinessResult businessResultUndeleteBurryingDelays = new BusinessResult();

                    // IgnoreSomeFilters is set only for the reload of refused rows and reset to
                    // Normal right after, because the shared context is read by every later query.
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.IgnoreSomeFilters;
                    SyncFilter syncFilter = syncContext.Parameters;
                    syncFilter.IdsToLoad = burryingDelayIdsToRecreate;
                    FilterBase tmpFilter = new BurryingDelayFilter();
                    tmpFilter.FilterInfoLevels = filter.FilterInfoLevels;
                    tmpFilter.SyncFilter = syncFilter;

                    BurryingDelayCollection undeletedBurryingDelays = dalBS.LoadBurryingDelays(filter, businessResultUndeleteBurryingDelays);
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;

                    businessResult.Merge(businessResultUndeleteBurryingDelays);
                    // The reloaded rows go back to the client as entities to add, undoing its
                    // local delete.
                    res.EntitiesToAdd = undeletedBurryingDelays;

                    // Refused ids are dropped from the delete list so DeletedEntitiesCount
                    // excludes them; for example 3 ids sent with 1 refused gives a count of 2.
                    tmpDeletedBurryingDelays.RemoveAll(undeletedBurryingDelayId => burryingDelayIdsToRecreate.Contains(undeletedBurryingDelayId));
                }
                else
                {
                    // Any other delete outcome, including violations of other kinds, is merged
                    // here and blocks the later steps through IsSuccess.
                    businessResult.Merge(businessResultBurryingDelaysDelete);
                }
            }

            #endregion

            #region add
            // Récupération des délais d'enfouissements ajoutés avec un id déjà existant
            if (businessResult.IsSuccess && addedBurryingDelayIds != null && addedBurryingDelayIds.Any())
            {
                // GetExistingIds checks the Id column of PV.BurryingDelay for the ids the client
                // sent as new.
                existingIdsAdded = new CommonRuleService().GetExistingIds(addedBurryingDelayIds, "PV.BurryingDelay", "Id",  null, tmpBusinessResult);
                businessResult.Merge(tmpBusinessResult);
            }
            // Mise à jour des entités à ajouter/modifier
            if (existingIdsAdded != null && existingIdsAdded.Any())
            {
                // Rows sent as new but already present on the server move to the update list:
                // added {A, B} with A already present becomes added {B} and updated {A}. AddRange
                // must run before RemoveAll or A would be lost.
                updatedBurryingDelays.AddRange(addedBurryingDelays.Where(item => existingIdsAdded.Contains(item.Id)));
                addedBurryingDelays.RemoveAll(item => existingIdsAdded.Contains(item.Id));
            }

            BurryingDelayRuleService burryingDelayRuleService = new BurryingDelayRuleService();
            foreach (BurryingDelay burryingDelay in updatedEntities)
            {
                // Each rule check returns its own result, merged so that any violation stops the
                // add and update steps below.
                tmpBusinessResult = burryingDelayRuleService.CheckFertiCalcNeed(burryingDelay);
                businessResult.Merge(tmpBusinessResult);
            }

            // Add and update each run only while businessResult is still successful, so one
            // failure skips everything after it.
            if (businessResult.IsSuccess && addedBurryingDelays.Any())
            {
                tmpBusinessResult = new BusinessResult();
                dalBS.AddBurryingDelays(filter, addedBurryingDelays, tmpBusinessResult);
                businessResult.Merge(tmpBusinessResult);
            }
            #endregion

            #region update

            if (businessResult.IsSuccess && updatedBurryingDelays.Any())
            {
                tmpBusinessResult = new BusinessResult();
                dalBS.UpdateBurryingDelays(filter, updatedBurryingDelays, tmpBusinessResult);
                businessResult.Merge(tmpBusinessResult);
            }

            #endregion

            // On remplit l'objet de résultat avec les informations synchro
            res.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts come from the lists after promotion and delete refusal, not from the caller's
            // inputs, and are filled even when the add or update step was skipped.
            res.SynchronizedElementsInfos.AddedEntitiesCount = addedBurryingDelays.Count;
            res.SynchronizedElementsInfos.DeletedEntitiesCount = tmpDeletedBurryingDelays.Count;
            res.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedBurryingDelays.Count;

            return res;
        }

        #endregion
    }
}
