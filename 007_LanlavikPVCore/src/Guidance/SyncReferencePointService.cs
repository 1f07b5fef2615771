/*
 * Loads reference points from PowerVision for a sync cycle and writes a received batch of
 * reference points back. LoadData fetches added, updated and deleted points by repeating the same
 * data-layer load, switching the SyncAction on SyncSqlQueryService.CurrentSyncContext before each
 * load. UpdateData first deletes the listed ids that still exist and turns additions whose id
 * already exists into updates. It then drops entities whose linked-data check raised warnings, can
 * refresh entries from a SyncFoundation-mode load, and finally saves updates and then additions.
 * Every stage merges into one BusinessResult, and the writes to the data layer run only while it
 * is successful.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Service de synchronisation des ReferencePoint de PowerVision vers SyncFoundation
    /// </summary>
    public class SyncReferencePointService : SyncServiceBase, ISyncReferencePointService
    {
        /// <summary>
        /// Chargement des données depuis PowerVision nécessaires à la synchronisation.
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation</param>
        /// <param name="addedEntities">Liste des <see cref="ReferencePoint"/> ajoutés</param>
        /// <param name="updatedEntities">Liste des <see cref="ReferencePoint"/> modifiés</param>
        /// <param name="deletedEntityIds">Liste des <see cref="ReferencePoint"/> supprimés</param>
        /// <param name="businessResult"> Paramètre out du résultat métier à retourner s'il est un échec technique ou métier</param>
        /// <returns>Contexte de synchronisation</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Only syncContext is checked; every out parameter gets an empty default below, so an
            // action that is skipped yields an empty collection rather than null.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ReferencePointDalService dataAccess = new ReferencePointDalService();

            ReferencePointFilter referencePointFilter = new ReferencePointFilter();
            addedEntities = new ReferencePointCollection();
            updatedEntities = new ReferencePointCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            // The filter carries the sync parameters taken from the context, and this same filter
            // object is used for all three loads.
            referencePointFilter.FilterInfoLevels = FilterInfoLevels.Level4;
            referencePointFilter.SyncFilter = syncContext.Parameters;

            SyncSqlQueryService.CurrentSyncContext = syncContext;

            #region Ajouts
            // This first load runs whatever the result state, since businessResult is still fresh
            // at this point.
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                // The three loads are called with identical arguments, so the SyncAction set just
                // before each call is the only thing that differs between them.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Added;
                BusinessResult<ReferencePointCollection> referencePointResult = dataAccess.LoadReferencePoints(LoadingLevel.Level3, null, referencePointFilter);
                addedEntities = referencePointResult.Value;
                businessResult.Merge(referencePointResult);
            }
            #endregion

            #region Modifications
            // Once a load has failed, the later loads are skipped and their out parameters keep
            // their empty defaults.
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;
                BusinessResult<ReferencePointCollection> referencePointResult = dataAccess.LoadReferencePoints(LoadingLevel.Level3, null, referencePointFilter);
                updatedEntities = referencePointResult.Value;
                businessResult.Merge(referencePointResult);
            }
            #endregion

            #region Suppressions
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Deleted;
                BusinessResult<ReferencePointCollection> referencePointCollectionResult =
                    dataAccess.LoadReferencePoints(LoadingLevel.Level3, null, referencePointFilter);

                ReferencePointCollection referencePointCollection = referencePointCollectionResult.Value;
                // Only the ids of the deleted points are handed back, as Guids, matching the
                // List<Guid> default above.
                deletedEntityIds = referencePointCollection.Select((item) => { return item.Id; }).ToList();
                businessResult.Merge(referencePointCollectionResult);
            }
            #endregion
            return syncContext;
        }

        /// <summary>
        /// Mise à jour des données dans PowerVision après synchronisation vers SyncFoundation.
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation</param>
        /// <param name="addedEntities">Liste des <see cref="ReferencePoint"/> ajoutés</param>
        /// <param name="updatedEntities">Liste des <see cref="ReferencePoint"/> modifiés</param>
        /// <param name="deletedEntityIds">Liste des <see cref="ReferencePoint"/> supprimés</param>
        /// <param name="switchedEntityIds">Dictionnaire des ids intervertis entre SyncFoundation et PowerVision</param>
        /// <param name="businessResult">Paramètre out du résultat métier à retourner s'il est un échec technique ou métier</param>
        /// <returns>Résultat de la mise à jour</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // All three lists must be non-null here; empty ones are accepted.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            #region Initialisation

            UpdateDataResult updateDataResult = new UpdateDataResult();
            BusinessResult tmpBusinessResult;
            // The helpers below add entries to and remove entries from these working collections,
            // so the final counts reflect what reaches the data layer rather than what was
            // received.
            ReferencePointCollection referencePointsToAdd = new ReferencePointCollection(addedEntities.Cast<ReferencePoint>().ToList());
            ReferencePointCollection referencePointsToUpdate = new ReferencePointCollection(updatedEntities.Cast<ReferencePoint>().ToList());
            ReferencePointCollection referencePointsToCheck = new ReferencePointCollection();
            // Every deleted id must be a Guid or the cast throws.
            List<Guid> referencePointIdsToDelete = deletedEntityIds.Cast<Guid>().ToList();
            List<Guid> deletedReferencePointIds = new List<Guid>();
            ReferencePointFilter referencePointFilter = new ReferencePointFilter();
            ReferencePointDalService dataAccess = new ReferencePointDalService();

            businessResult = new BusinessResult();
            referencePointFilter.FilterInfoLevels = FilterInfoLevels.Level4;
            // IdsToLoad starts empty; the refresh stage further down runs only if ids have been
            // put into it by then.
            referencePointFilter.SyncFilter = new SyncFilter() { IdsToLoad = new List<Guid>() };
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

            #endregion

            #region Suppression des entités supprimées

            //On supprime d'abord les entités marqués comme supprimés, avant la vérification des entités existantes
            if (businessResult.IsSuccess
                && EnumerableHelper.IsNotNullOrEmpty(referencePointIdsToDelete))
            {
                tmpBusinessResult = DeleteItems(referencePointIdsToDelete, referencePointFilter);
                businessResult.Merge(tmpBusinessResult);
            }

            #endregion


            #region Ajout ou mise à jours des entités qui existent déjà
            // Runs even if deletion failed, because it only reshuffles the working lists and the
            // saves below are guarded by IsSuccess. Example: for additions A, B and C where B
            // already exists in PV.ReferencePoint, referencePointsToAdd ends as A and C, and B
            // joins referencePointsToUpdate.
            tmpBusinessResult = CheckExistingItems(referencePointsToAdd, referencePointsToUpdate);
            businessResult.Merge(tmpBusinessResult);
            #endregion

            #region Vérification des données liées
            // Points excluded for linked-data warnings are removed from both working lists, so
            // they are neither added nor updated; their ids are appended to
            // deletedReferencePointIds.
            tmpBusinessResult = CheckLinkedData(referencePointsToAdd, referencePointsToUpdate, deletedReferencePointIds);
            businessResult.Merge(tmpBusinessResult);
            #endregion

            #region Mise à jour des entités déjà existantes
            if (referencePointFilter.SyncFilter.IdsToLoad.Any())
            {
                // referencePointsToCheck is the list whose entries get replaced by, or extended
                // with, the reloaded points.
                tmpBusinessResult = UpdateItems(referencePointsToCheck, referencePointFilter, syncContext);
                businessResult.Merge(tmpBusinessResult);
            }
            #endregion

            #region Ajouts/Mises à jours des référentiels

            // Updates are saved before additions; both calls use the same filter and a new empty
            // map object list, and each runs only while every earlier stage succeeded.
            if (businessResult.IsSuccess && referencePointsToUpdate.IsNotNullOrEmpty())
            {
                tmpBusinessResult = new BusinessResult();
                tmpBusinessResult = dataAccess.UpdateReferencePoints(referencePointFilter, referencePointsToUpdate, new List<PVMapObject>(), Guid.Empty);
                businessResult.Merge(tmpBusinessResult);
            }

            if (businessResult.IsSuccess && referencePointsToAdd.IsNotNullOrEmpty())
            {
                tmpBusinessResult = new BusinessResult();
                tmpBusinessResult = dataAccess.AddReferencePoints(referencePointFilter, referencePointsToAdd, new List<PVMapObject>(), Guid.Empty, false);
                businessResult.Merge(tmpBusinessResult);
            }

            #endregion

            // Counts are read after the helpers have adjusted the lists, so in the A, B, C example
            // AddedEntitiesCount is 2 and B counts as an update. DeletedEntitiesCount is the
            // number of ids received, not the number that actually existed.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Event;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = referencePointsToAdd.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = referencePointIdsToDelete.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = referencePointsToUpdate.Count;

            return updateDataResult;
        }

        /// <summary>
        /// Deletes only those requested ids that GetExistingIds finds in the Id column of
        /// PV.ReferencePoint. The parameter is reassigned to that filtered list, and the delete is
        /// skipped if the lookup reported a failure.
        /// </summary>
        private static BusinessResult DeleteItems(List<Guid> deletedReferencePointIds, ReferencePointFilter referencePointFilter)
        {
            BusinessResult globalResult = new BusinessResult();
            BusinessResult deleteResult = new BusinessResult();

            deletedReferencePointIds = new CommonRuleService().GetExistingIds(deletedReferencePointIds, "PV.ReferencePoint", "Id", null, deleteResult);

            globalResult.Merge(deleteResult);

            if (globalResult.IsSuccess)
            {
                deleteResult = new ReferencePointDalService().DeleteReferencePoints(referencePointFilter, deletedReferencePointIds);
                globalResult.Merge(deleteResult);
            }

            return globalResult;
        }

        /// <summary>
        /// Moves additions whose id already exists in PV.ReferencePoint over to the update list,
        /// changing both collections in place. With no additions no lookup is made,
        /// existingReferencePointIds stays null and nothing moves.
        /// </summary>
        private static BusinessResult CheckExistingItems(ReferencePointCollection addedReferencePoints, ReferencePointCollection updatedReferencePoints)
        {
            BusinessResult businessResult = new BusinessResult();
            List<Guid> existingReferencePointIds = null;

            List<Guid> addedReferencePointIds = addedReferencePoints.Select((item) => { return item.Id; }).ToList();
            if (addedReferencePointIds.IsNotNullOrEmpty())
            {
                BusinessResult getExistingIdResult = new BusinessResult();
                existingReferencePointIds = new CommonRuleService().GetExistingIds(addedReferencePointIds, "PV.ReferencePoint", "Id", null, getExistingIdResult);
                businessResult.Merge(getExistingIdResult);

            }

            if (businessResult.IsSuccess && existingReferencePointIds != null && existingReferencePointIds.Any())
            {
                // The copy must come before RemoveAll; removing first would leave nothing for the
                // Where to match, and those points would be lost from both lists.
                updatedReferencePoints.AddRange(addedReferencePoints.Where((item) => { return existingReferencePointIds.Contains((item.Id)); }));
                addedReferencePoints.RemoveAll((item) => { return existingReferencePointIds.Contains(item.Id); });
            }

            return businessResult;
        }

        /// <summary>
        /// Runs the rule service's linked-data check on both lists and treats every warning from
        /// either check as an exclusion. The third parameter is written, not read: each excluded id
        /// is appended to it.
        /// </summary>
        private static BusinessResult CheckLinkedData(ReferencePointCollection addedReferencePoints, ReferencePointCollection updatedReferencePoints, List<Guid> referencePointIdsToDelete)
        {
            Guid referencePointId;
            BusinessResult businessResult = new BusinessResult();
            ReferencePointRuleService businessService = new ReferencePointRuleService();

            BusinessResult linkedDataResult = businessService.CheckLinkedData(addedReferencePoints);
            businessResult.Merge(linkedDataResult);

            linkedDataResult = businessService.CheckLinkedData(updatedReferencePoints);
            businessResult.Merge(linkedDataResult);

            //Exclusion pour la synchro des entités qui ont des données liées
            if (businessResult.AllWarnings() != null && businessResult.AllWarnings().Any())
            {
                //Récupération des ids des entités pour exclusion
                foreach (Data.Internal.BusinessViolation item in businessResult.AllWarnings())
                {
                    // Each warning must carry the point id under the "Id" key of EntityRefKey, or
                    // the unboxing cast throws.
                    referencePointId = (Guid)item.EntityRefKey["Id"];

                    if (addedReferencePoints != null && addedReferencePoints.Any())
                    {
                        if (addedReferencePoints.Select(item => item.Id).Contains(referencePointId))
                        {
                            // An id present in both lists is appended twice, once for each list it
                            // is removed from.
                            referencePointIdsToDelete.Add(referencePointId);
                            addedReferencePoints.RemoveAll(item => item.Id == referencePointId);
                        }
                    }
                    if (updatedReferencePoints != null && updatedReferencePoints.Any())
                    {
                        if (updatedReferencePoints.Select(item => item.Id).Contains(referencePointId))
                        {
                            referencePointIdsToDelete.Add(referencePointId);
                            updatedReferencePoints.RemoveAll(item => item.Id == referencePointId);
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Reloads points through the data layer using the filter, then puts the loaded versions in
        /// place of same-id entries in referencePointsToUpdate and appends any loaded point not
        /// already there.
        /// </summary>
        private static BusinessResult UpdateItems(ReferencePointCollection referencePointsToUpdate, ReferencePointFilter referencePointFilter, SyncContext syncContext)
        {
            BusinessResult businessResult = new BusinessResult();
            BusinessResult<ReferencePointCollection> referencePointsByIdResult;

            // SyncAction is cleared for this load and restored right after it, so the rest of
            // UpdateData sees the caller's action again.
            SyncAction originalSyncAction = syncContext.SyncAction;
            syncContext.SyncAction = SyncAction.None;

            // LoadingMode is switched only around this load; afterwards it is set to PowerVision,
            // not to whatever value it held before.
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.SyncFoundationToPowerVision;
            referencePointsByIdResult =
                new ReferencePointDalService().LoadReferencePoints(LoadingLevel.Level3, null, referencePointFilter);
            ReferencePointCollection loadedReferencePoints = referencePointsByIdResult.Value;

            businessResult.Merge(referencePointsByIdResult);
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.PowerVision;

            syncContext.SyncAction = originalSyncAction;

            // After a failed or empty load the list is left exactly as it was.
            if (businessResult.IsSuccess && loadedReferencePoints != null && loadedReferencePoints.Any())
            {
                // Example: the list holds A and B and the load returns B' and C; A survives, B is
                // removed, and the AddRange below gives A, B' and C.
                referencePointsToUpdate.RemoveAll((item) =>
                {
                    return loadedReferencePoints.Select(item1 =>
                    {
                        return item1.Id;
                    }).Contains(item.Id);
                });

                referencePointsToUpdate.AddRange(loadedReferencePoints);
            }
            return businessResult;
        }

        #region AddFilterCTTable
        /// <summary>
        /// Permet d'Ajouter le filtre sur les tables CT
        /// </summary>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Returns the CT table filter queries for PV.ReferencePoint, keyed by SyncVersion, as
            // built by SyncHelper.GetFarmGroupFilterQueries for this context.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.ReferencePoint", false);
        }

        #endregion
    }
}
