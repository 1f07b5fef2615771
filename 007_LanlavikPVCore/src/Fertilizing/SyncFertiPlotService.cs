/*
 * Synchronizes fertilization plots in both directions. LoadData reads the added, updated and
 * deleted plots in three passes with one filter, changing only the SyncAction on
 * SyncSqlQueryService.CurrentSyncContext and copying back the last entity id each pass reaches.
 * UpdateData applies received changes locally: it deletes first, turns additions that already
 * exist into updates, drops or reloads plots whose description was deleted, removes other plots
 * holding the same PlotId, then saves updates before additions and reports counts.
 * CurrentSyncContext must be set before any DAL call, since the loads and saves read it. The
 * static helpers give the farm join and farm-group filters for the sync SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using System.Collections;
using Lanlavik.PV.Sync;
using System.Linq;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Rules;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Service de synchronisation des parcelles de fertilisation.
    /// </summary>
    public class SyncFertiPlotService : SyncServiceBase, ISyncFertiPlotService
    {
        /// <summary>
        /// Méthode abstraite permettant de charger les données selon le SyncContext.
        /// Permet de charger les données en intégralité ou bien de charger les données permettant de faire une synchronisation dans le but d'une application cliente.
        /// </summary>
        /// <param name="syncContext"></param>
        /// <param name="addedEntities"></param>
        /// <param name="updatedEntities"></param>
        /// <param name="deletedEntityIds"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities,
            out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // All outputs start null, so a pass skipped because of an earlier violation leaves its
            // output null.
            FertiPlotCollection fertiPlotsToDelete = null;
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new BusinessResult();

            // The same filter serves all three passes; only the SyncAction set on the shared
            // context differs between them.
            FertiPlotFilter fertiPlotFilter = new FertiPlotFilter
            {
                FilterInfoLevels = FilterInfoLevels.Required,
                FertiPlotInfoLevels = FertiPlotInfoLevels.FertiPlotDescription | FertiPlotInfoLevels.FertiPlotCropList,
                IsFertiPlotCreating = false,
                SyncFilter = syncContext.Parameters
            };

            // The DAL calls below take the sync context from this shared property, so it must be
            // assigned before the first load.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Chargement des parcelles de fertiisation à ajouter
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Added;
            addedEntities = FertiDalService.LoadFertiPlots(fertiPlotFilter, businessResult);
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;


            // Each later pass runs only if no violation has been recorded so far; all passes write
            // into the single businessResult.
            if (!businessResult.HasViolations())
            {
                // Chargement des parcelles de fertiisation à mettre à jour
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;
                updatedEntities = FertiDalService.LoadFertiPlots(fertiPlotFilter, businessResult);
                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            }

            if (!businessResult.HasViolations())
            {
                // Chargement des parcelles de fertiisation à supprimer
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Deleted;
                fertiPlotsToDelete = FertiDalService.LoadFertiPlots(fertiPlotFilter, businessResult);
                // This query is deferred, so the ids are read only when the caller enumerates
                // deletedEntityIds.
                deletedEntityIds = from FertiPlot seed in fertiPlotsToDelete select seed.Id;
                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            // The returned context carries the last ids recorded by the passes that actually ran.
            return syncContext;
        }

        /// <summary>
        /// Méthode abstraite permettant de mettre à jour les données dans la base locale.
        /// </summary>
        /// <param name="syncContext"></param>
        /// <param name="addedEntities"></param>
        /// <param name="updatedEntities"></param>
        /// <param name="deletedEntityIds"></param>
        /// <param name="switchedEntityIds"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities,
            IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            // All three collections are required, even when empty.
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new BusinessResult();
            BusinessResult internalBusinessResult;
            // Separate results let each step test its own violations before they are merged into
            // businessResult.
            BusinessResult loadBusinessResult = new BusinessResult();
            BusinessResult raiseErrorBusinessResult;
            BusinessResult checkLinkedDataBusinessResult = new BusinessResult();
            BusinessResult existingBusinessResult = new BusinessResult();

            UpdateDataResult result = new UpdateDataResult();

            FertiPlotCollection typedAddedEntities = new FertiPlotCollection(addedEntities.Cast<FertiPlot>());
            FertiPlotCollection typedUpdatedEntities = new FertiPlotCollection(updatedEntities.Cast<FertiPlot>());
            // Deferred cast: the ids are enumerated again at each use below, including the count
            // at the end.
            IEnumerable<System.Guid> typedDeletedEntityIds = deletedEntityIds.Cast<System.Guid>();
            List<System.Guid> predeletedEntityIds = new List<System.Guid>();

            FertiPlotCollection entitiesToUpdate = new FertiPlotCollection();

            FertiPlotFilter fertiPlotFilter = new FertiPlotFilter
            {
                FilterInfoLevels = FilterInfoLevels.Required,
                FertiPlotInfoLevels = FertiPlotInfoLevels.FertiPlotDescription | FertiPlotInfoLevels.FertiPlotCropList,
                IsFertiPlotCreating = false,
                SyncFilter = syncContext.Parameters
            };

            FertiPlotRuleService fertiPlotRuleService = new FertiPlotRuleService();
            CommonRule commonRule = new CommonRule();
            CommonRuleService commonRuleService = new CommonRuleService();
            List<System.Guid> conflictingIds = new List<System.Guid>();
            List<System.Guid> idsToReload = new List<System.Guid>();
            List<System.Guid> existingIds = new List<System.Guid>();

            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // The caller kind stays Synchronization for the whole update and is set back to
            // Unknown only just before returning.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

            // on supprime les parcelles de fertilisation inexistantes sur le CT car non synchronisées
            if (typedDeletedEntityIds.IsNotNullOrEmpty())
            {
                // Deletions run first, with the same filter, and their violations go straight into
                // businessResult.
                FertiDalService.DeleteFertiPlots(new List<System.Guid>(typedDeletedEntityIds), fertiPlotFilter, null, businessResult);
            }

            // test d'existence
            if (typedAddedEntities.IsNotNullOrEmpty())
            {
                // Asks which added ids already exist in PV.FertiPlot.Id. Example: added A and B, A
                // already stored, so A is moved to the updates and B stays an addition.
                existingIds = commonRuleService.GetExistingIds(typedAddedEntities.Select(item => item.Id).ToList(), "PV.FertiPlot", "Id", null, existingBusinessResult);
                businessResult.Merge(existingBusinessResult);
                // If the existence check fails, nothing is moved and its violation stays merged in
                // businessResult.
                if (!existingBusinessResult.HasViolations() && existingIds.IsNotNullOrEmpty())
                {
                    // les éléments existant en modif simple
                    typedUpdatedEntities.AddRange(typedAddedEntities.Where(item => existingIds.Contains(item.Id)));
                    typedAddedEntities.RemoveAll(item => existingIds.Contains(item.Id));
                }
            }

            // on récupère les éléments impactés par les suppressions des dépendants
            fertiPlotRuleService.CheckLinkedData(typedAddedEntities, checkLinkedDataBusinessResult);
            // Added plots whose check reports DescriptionDataDeleted are removed from the
            // additions and kept in predeletedEntityIds, returned later as EntityIdsToDelete.
            if (checkLinkedDataBusinessResult.HasViolations())
            {
                businessResult.Merge(checkLinkedDataBusinessResult);


                // on supprime les éléments sans description supprimée
                foreach (System.Guid seedId in commonRule.GetViolatedEntityIds(checkLinkedDataBusinessResult, "Id",
                    BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
                {
                    // The Contains test keeps one entry per id when an id carries several such
                    // violations.
                    if (!predeletedEntityIds.Contains(seedId))
                    {
                        predeletedEntityIds.Add(seedId);
                        typedAddedEntities.RemoveAll(item => item.Id == seedId);
                    }
                }
            }

            // A fresh result keeps the updates' check separate from the violations already found
            // for the additions.
            checkLinkedDataBusinessResult = new BusinessResult();
            fertiPlotRuleService.CheckLinkedData(typedUpdatedEntities, checkLinkedDataBusinessResult);
            if (checkLinkedDataBusinessResult.HasViolations())
            {
                businessResult.Merge(checkLinkedDataBusinessResult);
                // on supprime les éléments sans description supprimée
                foreach (System.Guid seedId in commonRule.GetViolatedEntityIds(checkLinkedDataBusinessResult, "Id",
                    BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
                {
                    // Updated plots with a deleted description are not saved; their ids are queued
                    // for a full reload instead.
                    typedUpdatedEntities.RemoveAll(item => item.Id == seedId);
                    if (!idsToReload.Contains(seedId))
                    {
                        idsToReload.Add(seedId);
                    }
                }
            }

            // on charge les éléments complets
            if (idsToReload.Any())
            {
                FertiPlotFilter fpFilter = new FertiPlotFilter
                {
                    SyncFilter = new SyncFilter
                    {
                        IdsToLoad = idsToReload
                    },
                    FilterInfoLevels = FilterInfoLevels.Required,
                    IsFertiPlotCreating = false,
                    FertiPlotInfoLevels = FertiPlotInfoLevels.FertiPlotDescription | FertiPlotInfoLevels.FertiPlotCropList
                };
                // CrossCallLoad applies only to this reload and is restored to Standard right
                // after it.
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.CrossCallLoad;
                FertiPlotCollection loadedFp = FertiDalService.LoadFertiPlots(fpFilter, loadBusinessResult);
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Standard;
                if (!loadBusinessResult.HasViolations() && loadedFp.IsNotNullOrEmpty())
                {
                    // on ajoute aux fps à mettre à jour donc
                    entitiesToUpdate.AddRange(loadedFp);
                }
                businessResult.Merge(loadBusinessResult);
            }

            // on fait un contrôle selon les demandes faites pour voir si on fait un calcul
            foreach (FertiPlot seed in updatedEntities)
            {
                // This loop walks the updatedEntities parameter as received, so plots moved over
                // from the additions are not checked and plots dropped for reload still are.
                raiseErrorBusinessResult = fertiPlotRuleService.CheckFertiCalcNeed(seed);
                businessResult.Merge(raiseErrorBusinessResult);
            }

            // suppression des FertiPlot existantes en SYNCRO : conflits de sens potentiel
            foreach (FertiPlot seed in typedUpdatedEntities)
            {
                internalBusinessResult = new BusinessResult();
                // Looks up the plot already stored for the same PlotId. Example: incoming X on
                // plot P while local Y sits on P, so Y is collected and deleted before X is saved.
                System.Nullable<System.Guid> exiFertiPlotId = fertiPlotRuleService.GetExistingFertiPlot(seed.FertiPlotDescription.PlotId, null, internalBusinessResult);
                businessResult.Merge(internalBusinessResult);
                if (exiFertiPlotId.HasValue && exiFertiPlotId.Value != seed.Id)
                {
                    conflictingIds.Add(exiFertiPlotId.Value);
                }
            }
            if (conflictingIds.IsNotNullOrEmpty())
            {
                BusinessResult businessResult2 = new BusinessResult();
                FertiDalService.DeleteFertiPlots(conflictingIds, fertiPlotFilter, null, businessResult2);
                businessResult.Merge(businessResult2);
            }

            // suppression des FertiPlot existantes à ajouter : conflits possibles
            conflictingIds = new List<System.Guid>();
            foreach (FertiPlot seed in typedAddedEntities)
            {
                internalBusinessResult = new BusinessResult();
                System.Nullable<System.Guid> exiFertiPlotId = fertiPlotRuleService.GetExistingFertiPlot(seed.FertiPlotDescription.PlotId, null, internalBusinessResult);
                businessResult.Merge(internalBusinessResult);
                if (exiFertiPlotId.HasValue && exiFertiPlotId.Value != seed.Id)
                {
                    conflictingIds.Add(exiFertiPlotId.Value);
                }
            }
            if (conflictingIds.IsNotNullOrEmpty())
            {
                BusinessResult businessResult2 = new BusinessResult();
                FertiDalService.DeleteFertiPlots(conflictingIds, fertiPlotFilter, null, businessResult2);
                businessResult.Merge(businessResult2);
            }



            // Saving happens only while businessResult is still a success; updates are saved
            // first, and additions only if that save also succeeded.
            if (businessResult.IsSuccess && typedUpdatedEntities.Any())
            {
                BusinessResult businessResultUpdate = new BusinessResult();
                FertiDalService.SaveFertiPlots(typedUpdatedEntities, fertiPlotFilter, null, businessResultUpdate);
                businessResult.Merge(businessResultUpdate);
            }

            if (businessResult.IsSuccess && typedAddedEntities.Any())
            {
                BusinessResult businessResultAdd = new BusinessResult();
                FertiDalService.SaveFertiPlots(typedAddedEntities, fertiPlotFilter, null, businessResultAdd);
                businessResult.Merge(businessResultAdd);
            }

            // These are the added ids dropped for a deleted description.
            result.EntityIdsToDelete = predeletedEntityIds;

            result.EntitiesToUpdate = entitiesToUpdate;

            result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            result.SynchronizedElementsInfos.AddedEntitiesCount = typedAddedEntities.Count;
            // Counts every deleted id received, by enumerating the deferred cast once more.
            result.SynchronizedElementsInfos.DeletedEntitiesCount = typedDeletedEntityIds.Count();
            result.SynchronizedElementsInfos.UpdatedEntitiesCount = typedUpdatedEntities.Count;

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Unknown;
            return result;
        }

        /// <summary>
        /// Ignores syncContext and returns a fixed inner join to PV.Farm on both FarmId and
        /// DomainId, so only ferti plots with a matching farm row are selected.
        /// </summary>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            return @"   INNER JOIN PV.Farm ON (PV.FertiPlot.FarmId = PV.Farm.FarmId AND PV.FertiPlot.DomainId = PV.Farm.DomainId)";
        }

        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Delegates to SyncHelper to build the farm-group filter queries against PV.Farm,
            // keyed by sync version.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
    }
}
