/*
 * Applies offline synchronization to burying modes, mirroring the delay service step for step.
 * LoadData fetches added, updated and deleted modes with the same BurryingModeDalService call,
 * each time setting a different SyncAction on SyncSqlQueryService.CurrentSyncContext and then
 * storing the matching last-entity id on the sync context; a violation in one pass skips the
 * remaining passes. UpdateData deletes first, turns in-use deletion refusals into rows the client
 * must re-add, converts client additions whose ids already exist into updates, runs rule checks,
 * then adds and updates while businessResult stays successful, and finally reports the three
 * counts.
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
    /// Service de synchro offline de modes d'enfouissement
    /// </summary>
    internal class SyncBurryingModeService : SyncServiceBase, ISyncBurryingModeService
    {
        #region methodes

        /// <summary>
        /// On charge les modes d'enfouissement sur le serveur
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

            // Holds the rows of the deleted pass before they are reduced to their ids.
            BurryingModeCollection burryingModeCollection = null;

            // Outputs begin null; a pass skipped after a violation leaves its output null for the
            // caller.
            businessResult = new BusinessResult();
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;

            // Création du filtre
            BurryingModeFilter filter = new BurryingModeFilter()
            {
                SyncFilter = syncContext.Parameters,
                FilterInfoLevels = FilterInfoLevels.CompleteInfo,
            };

            BurryingModeDalService dalBS = new BurryingModeDalService();
            // LoadBurryingModes reads the sync action and cursor from this shared static context,
            // so it must be set before the first load.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // On récupère les entités à ajouter
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.KeepAdded;
            // KeepAdded selects the added rows; afterwards the last added id is copied back onto
            // syncContext.
            addedEntities = dalBS.LoadBurryingModes(filter, businessResult);
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

            // On récupère les entités à modifier
            if (!businessResult.HasViolations())
            {
                // Skipped when the added pass already put a violation into the shared
                // businessResult.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.KeepUpdated;
                updatedEntities = dalBS.LoadBurryingModes(filter, businessResult);
                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            }

            // On récupère les entités à supprimer
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.KeepDeleted; 
                burryingModeCollection = dalBS.LoadBurryingModes(filter, businessResult);
                // The projection is lazy: ids are pulled from the collection only when the caller
                // iterates the result.
                deletedEntityIds = burryingModeCollection.Select(burryingMode => burryingMode.Id);
                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            // The caller gets the same context back, carrying the last added, updated and deleted
            // ids.
            return syncContext;
        }

        /// <summary>
        /// On met à jour les modes d'enfouissement sur le serveur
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
            BurryingModeFilter filter = new BurryingModeFilter()
            {
                SyncFilter = syncContext.Parameters,
                FilterInfoLevels = FilterInfoLevels.CompleteInfo,
            };

            // Inputs are turned into mutable typed lists; elements that are not BurryingMode, or
            // deleted ids that are not Guids, make Cast throw InvalidCastException.
            BurryingModeCollection addedBurryingModes = new BurryingModeCollection(addedEntities.Cast<BurryingMode>().ToList());
            BurryingModeCollection updatedBurryingModes = new BurryingModeCollection(updatedEntities.Cast<BurryingMode>().ToList());
            var tmpDeletedBurryingModes = deletedEntityIds.Cast<System.Guid>().ToList();
            System.Collections.Generic.List<System.Guid> addedBurryingModeIds = null;
            System.Collections.Generic.List<System.Guid> existingIdsAdded = null;

            // Récuération des id des modes d'enfouissements ajoutés
            addedBurryingModeIds = addedBurryingModes.Select(burryingMode => burryingMode.Id).ToList();

            // Passed as-is to the existing-id lookup; the add and update calls each get a new
            // instance instead.
            BusinessResult tmpBusinessResult = new BusinessResult();
            BurryingModeDalService dalBS = new BurryingModeDalService();
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            #region delete

            // Deletes are handled before adds and updates so rows the server keeps can be returned
            // to the client in this same call.
            if (businessResult.IsSuccess && tmpDeletedBurryingModes.Any())
            {
                // Suppression des modes d'enfouissement en fonction des ids des modes d'enfouissements à supprimer
                BusinessResult businessResultBurryingModesDelete = new BusinessResult();
                dalBS.DeleteBurryingModes(filter, tmpDeletedBurryingModes, businessResultBurryingModesDelete);

                // UsingError marks a mode still referenced by other data; these refusals are not
                // merged, so they do not fail the sync, and the rows are reloaded for the client.
                if (businessResultBurryingModesDelete.AllViolations(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.UsingError) != null && businessResultBurryingModesDelete.AllViolations(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.UsingError).Any())
                {
                    System.Collections.Generic.List<System.Guid> burryingModeIdsToRecreate = new System.Collections.Generic.List<System.Guid>();
                    foreach (Lanlavik.Data.Internal.BusinessViolation violation in businessResultBurryingModesDelete.AllViolations(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.UsingError))
                    {
                        // The violation's EntityRefKey must hold the mode id as a Guid under "Id",
                        // or the cast throws.
                        burryingModeIdsToRecreate.Add((System.Guid)violation.EntityRefKey["Id"]);
                    }

                    BusinessResult businessResultUndeleteBurryingModes = new BusinessResult();

                    // The relaxed loading mode applies to this single reload and is put back to
                    // Normal immediately, since later queries share the same context.
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.IgnoreSomeFilters;
                    SyncFilter syncFilter = syncContext.Parameters;
                    syncFilter.IdsToLoad = burryingModeIdsToRecreate;
                    FilterBase tmpFilter = new BurryingModeFilter();
                    tmpFilter.FilterInfoLevels = filter.FilterInfoLevels;
                    tmpFilter.SyncFilter = syncFilter;

                    BurryingModeCollection undeletedBurryingModes = dalBS.LoadBurryingModes(filter, businessResultUndeleteBurryingModes);
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;

                    businessResult.Merge(businessResultUndeleteBurryingModes);
                    // Returning the kept rows as entities to add lets the client re-create modes
                    // it deleted locally.
                    res.EntitiesToAdd = undeletedBurryingModes;

                    // Kept ids leave the delete list, so with 4 ids sent and 2 kept
                    // DeletedEntitiesCount is 2.
                    tmpDeletedBurryingModes.RemoveAll(undeletedBurryingModeId => burryingModeIdsToRecreate.Contains(undeletedBurryingModeId));
                }
                else
                {
                    // Without UsingError violations the delete result is merged whole, and any
                    // violation in it stops the add and update steps.
                    businessResult.Merge(businessResultBurryingModesDelete);
                }
            }

            #endregion

            #region add
            // Récupération des modes d'enfouissements ajoutés avec un id déjà existant
            if (businessResult.IsSuccess && addedBurryingModeIds != null && addedBurryingModeIds.Any())
            {
                // Looks up which of the client's new ids are already present in the Id column of
                // PV.BurryingMode.
                existingIdsAdded = new CommonRuleService().GetExistingIds(addedBurryingModeIds, "PV.BurryingMode", "Id",  null, tmpBusinessResult);
                businessResult.Merge(tmpBusinessResult);
            }
            // Mise à jour des entités à ajouter/modifier
            if (existingIdsAdded != null && existingIdsAdded.Any())
            {
                // Already existing ids are moved from additions to updates; with added {X, Y} and
                // X found, added becomes {Y} and updated gains X. Copying must precede removal or
                // X would be dropped.
                updatedBurryingModes.AddRange(addedBurryingModes.Where(item => existingIdsAdded.Contains(item.Id)));
                addedBurryingModes.RemoveAll(item => existingIdsAdded.Contains(item.Id));
            }

            BurryingModeRuleService burryingModeRuleService = new BurryingModeRuleService();
            foreach (BurryingMode burryingMode in updatedEntities)
            {
                // Rule check results are merged one by one; any violation prevents the add and
                // update calls below.
                tmpBusinessResult = burryingModeRuleService.CheckFertiCalcNeed(burryingMode);
                businessResult.Merge(tmpBusinessResult);
            }

            // Both write steps check IsSuccess first, so an error in the delete, lookup, rules or
            // add step skips everything after it.
            if (businessResult.IsSuccess && addedBurryingModes.Any())
            {
                tmpBusinessResult = new BusinessResult();
                dalBS.AddBurryingModes(filter, addedBurryingModes, tmpBusinessResult);
                businessResult.Merge(tmpBusinessResult);
            }
            #endregion

            #region update

            if (businessResult.IsSuccess && updatedBurryingModes.Any())
            {
                tmpBusinessResult = new BusinessResult();
                dalBS.UpdateBurryingModes(filter, updatedBurryingModes, tmpBusinessResult);
                businessResult.Merge(tmpBusinessResult);
            }

            #endregion

            // On remplit l'objet de résultat avec les informations synchro
            res.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // The reported counts reflect the lists after ids were moved and refused deletes
            // removed, and are set whether or not the writes ran.
            res.SynchronizedElementsInfos.AddedEntitiesCount = addedBurryingModes.Count;
            res.SynchronizedElementsInfos.DeletedEntitiesCount = tmpDeletedBurryingModes.Count;
            res.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedBurryingModes.Count;

            return res;
        }

        #endregion
    }
}
