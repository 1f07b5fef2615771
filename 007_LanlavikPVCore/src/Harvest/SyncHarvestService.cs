/*
 * Applies incoming changes to Harvest records for synchronisation, in two steps. LoadData collects
 * the local harvests that were added, updated or deleted. UpdateData applies a remote batch
 * locally and returns what the other side must add, update or delete in turn. Both methods first
 * set SyncSqlQueryService.CurrentSyncContext to the given context; each DAL load then reads that
 * shared context (SyncAction, LoadingMode, Parameters) as well as the filter, so the flags must be
 * set before each load and restored after it. UpdateData also sets
 * ServiceContextPV.Current.CallerKind to Sync while it works and sets it back to Unknown before it
 * returns.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Harvest
{
    using Harvest = Lanlavik.PV.Common.Harvest.Harvest;

    /// <summary>
    /// Service for managing HarvestS
    /// </summary>
    public class SyncHarvestService : SyncServiceBase, ISyncHarvestService
    {
        /// <summary>
        /// Obtenir les enregistrements modifiés sur la gestion SQL SYNC(
        /// </summary>
        /// <param name="syncContext">Context de syncho</param>
        /// <param name="addedEntities">Entités ajoutées</param>
        /// <param name="updatedEntities">Entités modifiées</param>
        /// <param name="deletedEntityIds">Entités supprimées</param>
        /// <param name="businessResult">Résultat de l'exécution du service</param>
        /// <returns>Entités synchro Récolte avec ces informations de synchro</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Every out value starts as an empty collection, so a caller gets empty sets, not
            // null, for any change kind that is skipped or whose load fails.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            HarvestCollection deletedHarvests = null;
            addedEntities = new HarvestCollection();
            updatedEntities = new HarvestCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();
            BusinessResult<HarvestCollection> loadHarvestsResult;

            // Filtre de chargement des récoltes
            HarvestFilter filter = new HarvestFilter()
            {
                FilterInfoLevels = FilterInfoLevels.Simple,
                SyncFilter = new SyncFilter()
                {
                    OnlyVisibleInList = false
                }
            };

            // The three loads below reuse the same filter object; only the SyncAction set on this
            // shared context differs between them.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Each change kind is loaded only when the context carries a marker for it, so a
            // context with all three markers null returns empty results and a fresh
            // BusinessResult.
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;

                // Chargement des données ajoutées
                loadHarvestsResult = HarvestDalService.LoadHarvests(filter);

                // The loaded value is taken only when the merged result is a success, so a failed
                // load leaves addedEntities as the empty collection.
                businessResult.Merge(loadHarvestsResult);
                if (businessResult.IsSuccess)
                {
                    addedEntities = loadHarvestsResult.Value;
                }

                // The initializer never sets DisplayOnlyCustomHarvest, so the add load ran with
                // its default value; the update and delete loads that follow run with it false.
                filter.DisplayOnlyCustomHarvest = false;

                // The marker is written back from the shared context into syncContext, and
                // syncContext is what this method returns.
                syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;
            }

            // Unlike the add load, the update and delete loads are skipped once any earlier load
            // has reported a violation.
            if (!businessResult.HasViolations() && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;

                // Chargement des données modifiées
                loadHarvestsResult = HarvestDalService.LoadHarvests(filter);

                businessResult.Merge(loadHarvestsResult);
                if (businessResult.IsSuccess)
                {
                    updatedEntities = loadHarvestsResult.Value;
                }

                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            }

            if (!businessResult.HasViolations() && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;

                // Chargement des données supprimées
                loadHarvestsResult = HarvestDalService.LoadHarvests(filter);

                businessResult.Merge(loadHarvestsResult);
                if (businessResult.IsSuccess)
                {
                    deletedHarvests = loadHarvestsResult.Value;
                    // Only the ids of deleted harvests are returned, as a List<Guid>; the loaded
                    // entities are discarded.
                    deletedEntityIds = deletedHarvests.Select(harvest => harvest.Id).ToList();
                }

                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }
            return syncContext;
        }

        /// <summary>
        /// Mise à jour des données Récolte locales à partir des données modifiées récoltées depuis les autres entreprises
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation</param>
        /// <param name="addedEntities">Nouvelles récoltes enregistrées dans les fermes voisines</param>
        /// <param name="updatedEntities">Récoltes modifiées enregistrées dans les fermes voisines</param>
        /// <param name="deletedEntityIds">Ids des récoltes détruites dans les fermes voisines</param>        
        /// <param name="switchedEntityIds">Liste des id de données basculées</param>
        /// <param name="businessResult">Résultat de l'exécution du service</param>
        /// <returns>Les données aves les informations mises à jour</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // These checks reject null arguments, but empty sequences pass and simply skip the
            // matching step.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new BusinessResult();

            // Cast throws InvalidCastException if an element is not a Harvest (or not a Guid on
            // the line after next), so the batch must hold exactly these types.
            var addedHarvests = new HarvestCollection(addedEntities.Cast<Harvest>().ToList());
            var updatedHarvests = new HarvestCollection(updatedEntities.Cast<Harvest>().ToList());
            var deletedHarvestIds = deletedEntityIds.Cast<Guid>().ToList();

            var result = new UpdateDataResult();
            HarvestFilter filter = new HarvestFilter()
            {
                FilterInfoLevels = FilterInfoLevels.Simple,
                SyncFilter = new SyncFilter() { IdsToLoad = new List<Guid>() }
            };
            var commonRuleService = new CommonRuleService();
            var commonRule = new CommonRule();
            var harvestRuleService = new HarvestRuleService();
            var entityCheckBusinessResult = new BusinessResult();
            var renamedHarvests = new HarvestCollection();
            var addalsoDeletedEntityIds = new List<Guid>();
            // This union is taken before any list is adjusted, so the uniqueness check below sees
            // every incoming harvest, including ones later moved, dropped or turned into
            // deletions.
            var harvestsToUpdate = new HarvestCollection(addedHarvests.Union(updatedHarvests));
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

            if (businessResult.IsSuccess && deletedHarvestIds.Any())
            {
                // Deletions run first. A harvest still used by a supply cannot be deleted, and
                // each such failure comes back as an ActionUsedSupply violation keyed by the
                // harvest's Id.
                BusinessResult deletingHarvestsResult = new HarvestDalService().DeleteHarvests(deletedHarvestIds, true, filter);
                if (!deletingHarvestsResult.AllViolations(BusinessErrorKindsPV.Sync.SupplyRef.ActionUsedSupply).IsNotNullOrEmpty())
                {
                    // With no ActionUsedSupply violation, the delete result is merged as is.
                    businessResult.Merge(deletingHarvestsResult);
                }
                else
                {
                    List<Guid> harvestIdsToRecreate = new List<Guid>();
                    foreach (var violation in deletingHarvestsResult.AllViolations(BusinessErrorKindsPV.Sync.SupplyRef.ActionUsedSupply))
                    {
                        // In this branch the delete result itself is not merged; each blocked
                        // harvest is read out of its violation, dropped from deletedHarvestIds (so
                        // it is not counted as deleted) and reloaded.
                        harvestIdsToRecreate.Add((Guid)(violation.EntityRefKey["Id"]));
                    }
                    deletedHarvestIds.RemoveAll(item => harvestIdsToRecreate.Contains(item));

                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.ForceSupplyRef;
                    var reloadFilterSyncFilter = syncContext.Parameters;
                    // The reload asks for exactly the blocked ids. For example, if deleting A and
                    // B fails only for B, then IdsToLoad is [B].
                    reloadFilterSyncFilter.IdsToLoad = harvestIdsToRecreate;

                    HarvestFilter reloadFilter = new HarvestFilter() { FilterInfoLevels = filter.FilterInfoLevels, SyncFilter = reloadFilterSyncFilter };
                    // These lines clear the companies and farm groups on reloadFilter, so the id-based
                    // reload below runs without those restrictions; being the context's, they are put
                    // back after it for the updates and additions.
                    var companyIds = reloadFilter.SyncFilter.CompanyIds;
                    var farmGroupIds = reloadFilter.SyncFilter.FarmGroupIds;
                    reloadFilter.SyncFilter.CompanyIds = null;
                    reloadFilter.SyncFilter.FarmGroupIds = null;

                    BusinessResult<HarvestCollection> loadHarvestsResult = HarvestDalService.LoadHarvests(reloadFilter);

                    businessResult.Merge(loadHarvestsResult);
                    if (businessResult.IsSuccess)
                    {
                        HarvestCollection relodedHarvests = loadHarvestsResult.Value;
                        // The blocked harvests are returned as EntitiesToAdd, so the sending side
                        // receives a copy of each harvest that could not be deleted here.
                        result.EntitiesToAdd = relodedHarvests;
                    }

                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.All;
                    reloadFilter.SyncFilter.CompanyIds = companyIds;
                    reloadFilter.SyncFilter.FarmGroupIds = farmGroupIds;
                }
            }

            var existingCheckBusinessResult = new BusinessResult();
            List<Guid> existingHarvestIds = null;
           
            var addedHarvestIds = addedHarvests.Select(item => item.Id).ToList();
            if (addedHarvestIds.IsNotNullOrEmpty())
            {
                // Incoming "added" harvests whose Id already exists in PV.Harvest are turned into
                // updates. For example, added {A,B} with A stored locally gives updated += A and
                // added = {B}.
                existingHarvestIds = commonRuleService.GetExistingIds<Guid>(addedHarvestIds, "PV.Harvest", "Id", null, existingCheckBusinessResult);
                businessResult.Merge(existingCheckBusinessResult);
            }
            // existingHarvestIds stays null when nothing was added, and the IsNotNullOrEmpty test
            // covers that case.
            if (businessResult.IsSuccess && existingHarvestIds.IsNotNullOrEmpty())
            {
                updatedHarvests.AddRange(addedHarvests.Where(item => existingHarvestIds.Contains(item.Id)));
                addedHarvests.RemoveAll(item => existingHarvestIds.Contains(item.Id));
            }

          

            // When conflicted data is being applied, the missing-row check and the uniqueness
            // check below are both skipped.
            if (!syncContext.IsUpdatingConflictedData)
            {
                // An update whose Id no longer exists locally means the harvest was modified
                // remotely but deleted here.
                var unexistingIds = commonRuleService.GetUnexistingIds(updatedHarvests.Select(item => item.Id).ToList(), "PV.Harvest", "Id", null, entityCheckBusinessResult);
                businessResult.Merge(entityCheckBusinessResult);

                if (businessResult.IsSuccess && unexistingIds.IsNotNullOrEmpty())
                {
                    // Each such harvest gets a DeletedModified warning with its name and is
                    // dropped from the update list; its Id is returned in EntityIdsToDelete, so
                    // the deletion is passed back to the sender instead of the harvest being
                    // recreated.
                    addalsoDeletedEntityIds.AddRange(updatedHarvests.Where(item => unexistingIds.Contains(item.Id)).Select(item => item.Id));
                    foreach (var Harvest in updatedHarvests.Where(item => unexistingIds.Contains(item.Id)))
                    {
                        string itemName = Harvest.HarvestDescription.Name;
                        businessResult.AddWarning(BusinessErrorKindsPV.Sync.CommonRef.DeletedModified, itemName);
                    }

                    updatedHarvests.RemoveAll(item => unexistingIds.Contains(item.Id));
                }
            }


            if (!syncContext.IsUpdatingConflictedData)
            {
                foreach (Harvest harvest in harvestsToUpdate)
                {
                    BusinessResult uniquenessCheckResult = new BusinessResult();
                    // Each harvest is checked on its own result, so a clash here does not fail the
                    // whole batch.
                    harvestRuleService.CheckHarvestUnicity(harvest, false, null, uniquenessCheckResult);
                    if (!uniquenessCheckResult.IsSuccess)
                    {
                        // The name is read before SetUnicity runs, so the sync message can report
                        // the value the harvest had before it was changed.
                        string oldValue = harvest.HarvestDescription.Name;
                        // SetUnicity receives the whole incoming set, so it can compare the
                        // harvest against the other harvests of the batch as well as against
                        // stored data.
                        harvestRuleService.SetUnicity(harvest, harvestsToUpdate);
                        if (businessResult.IsSuccess)
                        {
                            // A renamed harvest is returned in EntitiesToUpdate, so the sender
                            // receives its new name.
                            renamedHarvests.Add(harvest);
                            harvestRuleService.SyncHarvestRuleService.AddBusinessSyncMessage(
                                harvest,
                                new SyncHarvestMessageParameters()
                                {
                                    MessageId = "Core.Harvest.Message.RenamedExistingHarvestNameSyncMessage",
                                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting,
                                    OldValue = oldValue
                                }, null, businessResult);
                        }
                    }
                }
            }
            var addedHarvestBusinessResult = new BusinessResult();
            // Linked data is checked separately for additions and updates, because a
            // DescriptionDataDeleted violation leads to a different outcome in each case.
            harvestRuleService.CheckLinkedData(new HarvestCollection(addedHarvests.Cast<Harvest>()), addedHarvestBusinessResult);
            if (addedHarvestBusinessResult.HasViolations())
            {
                businessResult.Merge(addedHarvestBusinessResult);

                foreach (Guid harvestId in commonRule.GetViolatedEntityIds(addedHarvestBusinessResult, "Id",
                                                                            BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
                {
                    // An added harvest whose description data is gone is not inserted; its Id goes
                    // back for deletion, and the Contains test keeps that Id from being listed
                    // twice.
                    if (!addalsoDeletedEntityIds.Contains(harvestId))
                    {
                        addalsoDeletedEntityIds.Add(harvestId);
                        addedHarvests.RemoveAll(item => item.Id == harvestId);
                    }
                }
            }
            var updatedHarvestBusinessResult = new BusinessResult();
            harvestRuleService.CheckLinkedData(new HarvestCollection(updatedHarvests.Cast<Harvest>()), updatedHarvestBusinessResult);
            if (updatedHarvestBusinessResult.HasViolations())
            {
                businessResult.Merge(updatedHarvestBusinessResult);

                foreach (Guid harvestId in commonRule.GetViolatedEntityIds(updatedHarvestBusinessResult, "Id",
                                                                                BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
                {
                    // An updated harvest whose description data is gone is not written; its Id is
                    // queued on the filter so the local copy is reloaded and sent back.
                    updatedHarvests.RemoveAll(item => item.Id == harvestId);
                    if (!filter.SyncFilter.IdsToLoad.Contains(harvestId))
                    {
                        filter.SyncFilter.IdsToLoad.Add(harvestId);
                    }
                }
            }

            // IdsToLoad is filled only by the loop above, so this reload runs only when some
            // update lost its description data.
            if (filter.SyncFilter.IdsToLoad.Any())
            {
                // Chargement des données ---- soit doublé, soit inexistant en lecture seule
                SyncAction currentSyncAction = syncContext.SyncAction;
                // SyncAction is set to None for this one load and then restored, so the change
                // filter does not limit an id-based reload; syncContext is the shared current
                // context set earlier.
                syncContext.SyncAction = SyncAction.None;
                BusinessResult<HarvestCollection> loadHarvestsResult = HarvestDalService.LoadHarvests(filter);
                syncContext.SyncAction = currentSyncAction;

                businessResult.Merge(loadHarvestsResult);
                HarvestCollection loadedHarvests = null;
                if (businessResult.IsSuccess)
                {
                    loadedHarvests = loadHarvestsResult.Value;
                    if (loadedHarvests.IsNotNullOrEmpty())
                    {
                        // Loaded copies replace renamed entries that have the same Id. For
                        // example, renamed {A,C} plus loaded {C,D} gives {A, loaded C, D}.
                        renamedHarvests.RemoveAll(item => loadedHarvests.Select(item1 => item1.Id).Contains(item.Id));
                        renamedHarvests.AddRange(loadedHarvests);
                    }
                }
            }

            if (businessResult.IsSuccess && updatedHarvests.Any())
            {
                // Local writes happen only when every step so far has succeeded; updates are
                // applied before additions.
                entityCheckBusinessResult = HarvestDalService.UpdateHarvests(updatedHarvests, filter);
                businessResult.Merge(entityCheckBusinessResult);
            }

            if (businessResult.IsSuccess && addedHarvests.Any())
            {
                entityCheckBusinessResult = new BusinessResult();
                HarvestDalService.AddHarvests(addedHarvests
                   , filter, null, entityCheckBusinessResult);
                businessResult.Merge(entityCheckBusinessResult);
            }

            // Renamed and reloaded harvests go back to the sender as updates, and the harvests
            // that were modified but deleted or that lost their description data go back as
            // deletions.
            result.EntitiesToUpdate = renamedHarvests;
            result.EntityIdsToDelete = addalsoDeletedEntityIds;
            // CallerKind is set back here so that later service calls are not treated as sync
            // calls.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Unknown;

            result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // The counts are taken from the final lists, after harvests were moved between them,
            // dropped, or reinstated because a supply still used them.
            result.SynchronizedElementsInfos.AddedEntitiesCount = addedHarvests.Count;
            result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedHarvestIds.Count;
            result.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedHarvests.Count;
            return result;     
        }
    }
}
