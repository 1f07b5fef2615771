/*
 * Synchronizes external thirds in two phases. LoadData returns the added, updated and deleted sets
 * by running the same DAL load three times and changing only SyncAction on the context held in
 * SyncSqlQueryService.CurrentSyncContext. UpdateData applies a received batch to the local table.
 * It first deletes, then turns adds that already exist into updates. Entities that fail checks are
 * dropped or swapped for their central version, and updates whose row is gone are reported as
 * deleted. Only then are updates and adds written. What could not be applied goes back in the
 * UpdateDataResult as ids to delete and entities to add or update.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Lanlavik.PV.Sync.SyncHelper;

namespace Lanlavik.PV.Core.Third.ExternalThird
{
    /// <summary>
    /// Classe permettant la gestion de la synchronisation des tiers externes.
    /// </summary>
    public class SyncExternalThirdService : SyncServiceBase, ISyncExternalThirdService
    {
        #region Public override methodes 

        /// <summary>
        /// Charge les tiers externes à synchroniser.
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation.</param>
        /// <param name="addedEntities">Collection de tiers externes à ajouter.</param>
        /// <param name="updatedEntities">Collection de tiers externes à mettre à jour.</param>
        /// <param name="deletedEntityIds">Collection d'identifiants de tiers externes à supprimer.</param>
        /// <param name="businessResult">Le résultat métier contenant les alertes et érreurs.</param>
        /// <returns>Le contexte de synchronisation.</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            Common.Third.ExternalThird.ExternalThirdCollection deletedExternalThirds = null;
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;

            businessResult = new BusinessResult();

            // Both LoadData and UpdateData build the filter at Description level and plug the
            // context's sync parameters into it. Any change made through filter.SyncFilter is
            // therefore made on syncContext.Parameters.
            var filter = new ExternalThirdRule().InitializeExternalThirdFilter(null, ExternalThirdMode.ExternalThird, FilterInfoLevels.Description);
            filter.SyncFilter = syncContext.Parameters;
            filter.SyncFilter.LoadAspect = true;
            ExternalThirdInfoLevels infoLevels = ExternalThirdInfoLevels.Base | ExternalThirdInfoLevels.Aspect;

            // The three loads below use the same filter and info levels. Only SyncAction on the
            // shared context differs between them, and that is what tells added, updated and
            // deleted rows apart.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.AddData;
            addedEntities = ExternalThirdDalService.LoadExternalThirds(filter, infoLevels, businessResult);

            // Once a load records a violation, the later loads are skipped. updatedEntities and
            // deletedEntityIds then stay null, and the caller learns why from businessResult.
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.UpdateData;
                updatedEntities = ExternalThirdDalService.LoadExternalThirds(filter, infoLevels, businessResult);
            }

            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.DeleteData;
                deletedExternalThirds = ExternalThirdDalService.LoadExternalThirds(filter, infoLevels, businessResult);
                // Only the ids of deleted rows are handed back. Select is deferred, so the ids are
                // read from deletedExternalThirds when the caller enumerates them.
                deletedEntityIds = deletedExternalThirds.Select(externalThird => externalThird.Id);
            }

            return syncContext;
        }

        /// <summary>
        /// Met à jour les tiers externes.
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation.</param>
        /// <param name="addedEntities">Collection de tiers externes à ajouter.</param>
        /// <param name="updatedEntities">Collection de tiers externes à mettre à jour.</param>
        /// <param name="deletedEntityIds">Collection d'identifiants de tiers externes à supprimer.</param>
        /// <param name="switchedEntityIds">Collection d'identifiants des entités ayant changé d'identifiant.</param>
        /// <param name="businessResult">Le résultat métier contenant les alertes et érreurs.</param>
        /// <returns>Un objet contenant les résultats de la synchronisation des donénes des tiers externes.</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            // Null collections are refused, but empty ones are fine. Each block below is guarded
            // so that it does no work on an empty set.
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new BusinessResult();
            UpdateDataResult syncResult = new UpdateDataResult();

            // Cast throws if an element is not an ExternalThird. The same holds at 192 for any
            // deleted id that is not a boxed Guid.
            Common.Third.ExternalThird.ExternalThirdCollection addedExternalThirds = new Common.Third.ExternalThird.ExternalThirdCollection(addedEntities.Cast<Common.Third.ExternalThird.ExternalThird>());
            Common.Third.ExternalThird.ExternalThirdCollection updatedExternalThirds = new Common.Third.ExternalThird.ExternalThirdCollection(updatedEntities.Cast<Common.Third.ExternalThird.ExternalThird>());
            List<Guid> receivedDeletedexternalThirdIds = deletedEntityIds.Cast<Guid>().ToList();
            BusinessResult tempBusinessResult;
            ExternalThirdDalService externalThirdDalService = new ExternalThirdDalService();
            ExternalThirdRuleService externalThirdRuleService = new ExternalThirdRuleService();
            Lanlavik.PV.Common.CommonRuleService commonRuleService = new CommonRuleService();

            var loadedInfoLevel = ExternalThirdInfoLevels.Base | ExternalThirdInfoLevels.Aspect;
            // These three collections become the result. They hold ids that the caller must
            // delete, central entities to re-add, and central entities to update.
            List<Guid> externalThirdIdsToDelete = new List<Guid>();
            Common.Third.ExternalThird.ExternalThirdCollection createdExternalThirds = new Common.Third.ExternalThird.ExternalThirdCollection();
            Common.Third.ExternalThird.ExternalThirdCollection updatedLocalExternalThirds = new Common.Third.ExternalThird.ExternalThirdCollection();

            // The caller kind is set on the shared service context before any rule or DAL call
            // below runs.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;
            BusinessViolationCollection businessWarnings = null;
            var filter = new ExternalThirdRule().InitializeExternalThirdFilter(null, ExternalThirdMode.ExternalThird, FilterInfoLevels.Description);
            filter.SyncFilter = syncContext.Parameters;
            // IdsToLoad starts empty. It collects ids of updated entities whose central version
            // must be reloaded instead of the received one (at 305 and 366).
            filter.SyncFilter.IdsToLoad = new List<Guid>();

            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Deletion runs first, so that a refused deletion can still be answered with a fresh
            // copy in the same pass.
            if (receivedDeletedexternalThirdIds.Count > 0)
            {
                tempBusinessResult = new BusinessResult();

                externalThirdDalService.DeleteExternalThirds(receivedDeletedexternalThirdIds, filter, DeleteScope.Local, tempBusinessResult);

                // A UsingError violation marks a delete that was refused because the entity is
                // still in use. Each one must carry its id as a Guid under EntityRefKey["Id"], or
                // the cast at 225 throws.
                BusinessViolationCollection warnings = tempBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError);

                if (warnings != null && warnings.Any())
                {
                    List<Guid> externalThirdIdsToAdd = new List<Guid>();

                    foreach (BusinessViolation violation in warnings)
                    {
                        externalThirdIdsToAdd.Add((Guid)violation.EntityRefKey["Id"]);
                    }

                    // The in-use refusals are cleared so they are not reported as failures;
                    // other deletion violations are carried over before tempBusinessResult is replaced.
                    tempBusinessResult.Clear(BusinessErrorKindsPV.EntityRef.UsingError);
                    businessResult.Merge(tempBusinessResult);

                    // SyncAction is set to Reset on the same object as
                    // SyncSqlQueryService.CurrentSyncContext (assigned at 209). The next load
                    // therefore uses the Reset action.
                    syncContext.SyncAction = SyncAction.Reset;

                    // The parameters are copied before IdsToLoad is set, so that this load is
                    // limited to the refused ids.
                    var newSyncFilter = CloneableManager.DeepCopy(syncContext.Parameters);

                    newSyncFilter.IdsToLoad = externalThirdIdsToAdd;

                    var loadFilter = new ExternalThirdFilter();
                    loadFilter.FilterInfoLevels = filter.FilterInfoLevels;
                    loadFilter.SyncFilter = newSyncFilter;

                    tempBusinessResult = new BusinessResult();

                    // The refused entities are loaded and returned as EntitiesToAdd, so the side
                    // that deleted them gets them back.
                    createdExternalThirds = ExternalThirdDalService.LoadExternalThirds(loadFilter, loadedInfoLevel, tempBusinessResult);
                    businessResult.Merge(tempBusinessResult);

                    // Refused ids are removed so that DeletedEntitiesCount counts real deletions
                    // only. For example, 5 received with 2 refused gives 3.
                    receivedDeletedexternalThirdIds.RemoveAll(undeletedExternalThirdId => externalThirdIdsToAdd.Contains(undeletedExternalThirdId));
                }
                else
                {
                    businessResult.Merge(tempBusinessResult);
                }
            }

            // Adds whose id is already in PV.ExternalThird are moved to the update set so they are
            // not inserted twice. For example, with adds {A, B} where A exists, A is updated and B
            // is added. The block is skipped if the deletion step left an error.
            if (businessResult.IsSuccess && addedExternalThirds.Any())
            {
                IEnumerable<Guid> existingExternalThirdIds = commonRuleService.GetExistingIds(
                    new List<Guid>(addedExternalThirds.Select(externalThird => externalThird.Id)),
                    "PV.ExternalThird",
                    "ExternalThirdId",
                    null,
                    businessResult);

                if (existingExternalThirdIds != null && existingExternalThirdIds.Any())
                {
                    updatedExternalThirds.AddRange(addedExternalThirds.Where(externalThird => existingExternalThirdIds.Contains(externalThird.Id)));
                    addedExternalThirds.RemoveAll(externalThird => existingExternalThirdIds.Contains(externalThird.Id));
                }
            }

            tempBusinessResult = new BusinessResult();
            // Added and updated sets are checked separately, each into a fresh result that is then
            // merged.
            externalThirdRuleService.CheckLinkedData(addedExternalThirds, tempBusinessResult);
            businessResult.Merge(tempBusinessResult);

            tempBusinessResult = new BusinessResult();
            externalThirdRuleService.CheckLinkedData(updatedExternalThirds, tempBusinessResult);
            businessResult.Merge(tempBusinessResult);

            // This covers every warning gathered so far, including any carried over from the
            // deletion step. Each warning must hold a Guid under EntityRefKey["Id"].
            businessWarnings = businessResult.AllWarnings();

            if (businessWarnings != null)
            {
                foreach (BusinessViolation violation in businessWarnings)
                {
                    Guid externalThirdId = (Guid)violation.EntityRefKey["Id"];

                    if (addedExternalThirds != null && addedExternalThirds.Any())
                    {
                        if (addedExternalThirds
                            .Select(item => item.Id)
                            .Contains(externalThirdId))
                        {
                            // An add with a warning is not inserted. Its id is returned in
                            // EntityIdsToDelete.
                            externalThirdIdsToDelete.Add(externalThirdId);
                            addedExternalThirds.RemoveAll(externalThird => externalThird.Id == externalThirdId);
                        }
                    }

                    if (updatedExternalThirds != null && updatedExternalThirds.Any())
                    {
                        if (updatedExternalThirds
                            .Select(item => item.Id)
                            .Contains(externalThirdId))
                        {
                            // An update with a warning is not applied. Its central version is
                            // reloaded at 380 and returned instead.
                            filter.SyncFilter.IdsToLoad.Add(externalThirdId);
                        }
                    }
                }
            }

            // When conflicted data is being updated, the existence check, the CheckExternalThirds
            // pass and the reload are all skipped. The updated set then goes to the write step as
            // it stands.
            if (!syncContext.IsUpdatingConflictedData)
            {
                tempBusinessResult = new BusinessResult();

                // This finds updated entities whose row no longer exists locally, using the
                // ExternalThirdId column of PV.ExternalThird.
                IEnumerable<Guid> unexistingExternalThirdIds = commonRuleService.GetUnexistingIds(
                    updatedExternalThirds
                        .Select(item => item.Id)
                        .ToList(),
                    "PV.ExternalThird",
                    "ExternalThirdId",
                    null,
                    tempBusinessResult);

                businessResult.Merge(tempBusinessResult);

                if (businessResult.IsSuccess && unexistingExternalThirdIds != null && unexistingExternalThirdIds.Any())
                {
                    externalThirdIdsToDelete.AddRange(unexistingExternalThirdIds);

                    foreach (var item in updatedExternalThirds.Where(item => unexistingExternalThirdIds.Contains(item.Id)))
                    {
                        // Each missing entity gets a DeletedModified sync message.
                        // SyncExternalThirdRuleService formats that kind with the entity's name
                        // and its company or farm group name. The entity is then dropped from the
                        // update set, and its id is returned for deletion.
                        new SyncExternalThirdRuleService().AddBusinessSyncMessage(
                            item,
                            new SyncExternalThirdMessageParameters
                            {
                                MessageId = "Core.Third.ExternalThird.Message.DeletedModifiedExternalThirdSyncMessage",
                                ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
                            },
                            null,
                            businessResult);
                    }

                    updatedExternalThirds.RemoveAll(item => unexistingExternalThirdIds.Contains(item.Id));
                }

                // CheckExternalThirds is skipped only when the farm group was merged and the
                // mobility mode is Farm. A merge in any other mode still runs it.
                if (!syncContext.FarmGroupMerged || ServiceContextPV.CurrentOrganismMobilityMode != OrganismMobilityMode.Farm)
                {
                    tempBusinessResult = new BusinessResult();
                    externalThirdRuleService.CheckExternalThirds(updatedExternalThirds, tempBusinessResult);
                    businessResult.Merge(tempBusinessResult);

                    // Unlike at 280, only the warnings of this check are read here. Earlier
                    // warnings have already been handled.
                    businessWarnings = tempBusinessResult.AllWarnings();

                    if (businessWarnings != null)
                    {
                        foreach (BusinessViolation violation in businessWarnings)
                        {
                            Guid externalThirdId = (Guid)violation.EntityRefKey["Id"];

                            if (updatedExternalThirds != null && updatedExternalThirds.Any())
                            {
                                if (updatedExternalThirds
                                    .Select(item => item.Id)
                                    .Contains(externalThirdId))
                                {
                                    filter.SyncFilter.IdsToLoad.Add(externalThirdId);
                                }
                            }
                        }
                    }
                }

                if (filter.SyncFilter.IdsToLoad != null && filter.SyncFilter.IdsToLoad.Any())
                {
                    tempBusinessResult = new BusinessResult();
                    // The action is saved and set to Reset for this load, then put back at 382.
                    // LoadingMode is switched to Central so the central version is read, and
                    // afterwards it is set to Local, not to any earlier value.
                    SyncAction cachedSyncAction = syncContext.SyncAction;

                    syncContext.SyncAction = SyncAction.Reset;
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Central;
                    var loadedExternalThirds = ExternalThirdDalService.LoadExternalThirds(filter, loadedInfoLevel, tempBusinessResult);
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Local;
                    syncContext.SyncAction = cachedSyncAction;

                    businessResult.Merge(tempBusinessResult);

                    if (businessResult.IsSuccess && loadedExternalThirds != null && loadedExternalThirds.Any())
                    {
                        // The reloaded ids are removed from the local update set. The central
                        // versions go out as EntitiesToUpdate, so those entities are not written
                        // locally.
                        updatedExternalThirds.RemoveAll(localExternalThird => loadedExternalThirds.Select(centralExternalThird => centralExternalThird.Id).Contains(localExternalThird.Id));
                        updatedLocalExternalThirds.AddRange(loadedExternalThirds);
                    }
                }
            }

            // Updates are written before adds. Either write is skipped if any error has been
            // recorded so far.
            if (businessResult.IsSuccess && updatedExternalThirds.Any())
            {
                tempBusinessResult = new BusinessResult();
                ExternalThirdDalService.UpdateExternalThirds(updatedExternalThirds, filter, loadedInfoLevel, tempBusinessResult);
                businessResult.Merge(tempBusinessResult);
            }

            if (businessResult.IsSuccess && addedExternalThirds.Any())
            {
                tempBusinessResult = new BusinessResult();
                ExternalThirdDalService.AddExternalThirds(addedExternalThirds, filter, tempBusinessResult);
                businessResult.Merge(tempBusinessResult);
            }

            syncResult.EntityIdsToDelete = externalThirdIdsToDelete;
            syncResult.EntitiesToAdd = createdExternalThirds;
            syncResult.EntitiesToUpdate = updatedLocalExternalThirds;
            syncResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // The counts come from the sets left after filtering. They are computed even when an
            // error skipped the writes above.
            syncResult.SynchronizedElementsInfos.AddedEntitiesCount = addedExternalThirds.Count();
            syncResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedExternalThirds.Count();
            syncResult.SynchronizedElementsInfos.DeletedEntitiesCount = receivedDeletedexternalThirdIds.Count();

            return syncResult;
        }

        # endregion Public override methodes 

        # region Public method

        /// <summary>
        /// Ajoute un filtre aux requêtes SQL (synchro)
        /// sur la table CT des tiers externes 
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation</param>
        /// <returns>Dictionnaire de requêtes a executer</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // The CT table queries get the farm group filter for PV.ExternalThird, keyed by sync
            // version.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.ExternalThird", true);
        }

        #endregion Public method
    }
}
