/*
 * Synchronizes islets between a sync source and the PV store. LoadData stores the context on
 * SyncSqlQueryService, then runs the add, update and delete loads whose last-entity marker is set,
 * skipping later steps once the shared result fails. UpdateData applies incoming changes. It
 * deletes first. It turns added islets that already exist into updates and updates of missing
 * islets into deletions. It holds back islets failing linked-data or farm checks and renumbers
 * clashing codes. Then it writes updates and additions. Both methods set state on
 * SyncSqlQueryService.CurrentSyncContext, and UpdateData also sets
 * ServiceContextPV.Current.CallerKind.
 */
namespace Lanlavik.PV.Core.Parcels.Islet
{
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Parcels.Islet;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Sync;
    using System;
    using System.Collections;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.Data.Internal;
    using Lanlavik.Rights;
    using Lanlavik.PV.Common.BusinessFilter;
    using System.Globalization;
    using Lanlavik.PV.Common.Settings;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.IC.Common.Linq;

    /// <summary>
    /// Islet sync service for engine
    /// </summary>
    public class SyncIsletService : SyncServiceBase, ISyncIsletService
    {
        /// <inheritdoc />
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities,
            out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

            // Init
            addedEntities = new IsletCollection();
            // The out values start empty so a caller still gets empty collections for every step
            // whose marker is null or that is skipped after a failure.
            updatedEntities = new IsletCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            // Only the SyncFilter of this filter reaches the DAL calls below.
            IsletFilter loadFilter = new IsletFilter()
            {
                FilterInfoLevels = FilterInfoLevels.LandUnits,
                SyncFilter = syncContext.Parameters
            };

            // The property holds the caller's own context object, so each SyncAction set below is
            // written onto syncContext itself.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Load added records from SyncSqlQuery
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                // GetAddedOrUpdatedSync serves both adds and updates; the SyncAction on the shared
                // context is the only input that differs between the two calls.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
                addedEntities = IsletDalService.GetAddedOrUpdatedSync(loadFilter.SyncFilter, null, businessResult);
            }

            // Load updated records
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                // The same businessResult instance is passed to every load, so a failure in the
                // add load skips this step.
                updatedEntities = IsletDalService.GetAddedOrUpdatedSync(loadFilter.SyncFilter, null, businessResult);
            }

            // Load deleted items
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                // Deleted records come back as ids only, not as islets.
                deletedEntityIds = IsletDalService.GetDeletedSync(loadFilter.SyncFilter, null, businessResult);
            }

            // The returned context carries the SyncAction of the last step that ran.
            return syncContext;
        }

        /// <inheritdoc />
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities,
            IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
            ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
            ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

            businessResult = new BusinessResult();

            BusinessResult tmpBusinessResult;
            UpdateDataResult result = new UpdateDataResult();
            // Each element is cast, so an element that is not an Islet throws; the copies can be
            // edited without touching the caller's sequences.
            IsletCollection addedEntitiesList = new IsletCollection(addedEntities.Cast<Islet>().ToList());
            IsletCollection updatedEntitiesList = new IsletCollection(updatedEntities.Cast<Islet>().ToList());
            List<Guid> deletedEntityIdsList = deletedEntityIds.Cast<Guid>().ToList();
            IsletCollection entitiesToRefresh = new IsletCollection();
            List<Guid> entityIdsToDelete = new List<Guid>();
            // Stays null when there are no added islets; the check before the reclassification
            // treats null as empty.
            List<Guid> existingIsletIds = null;
            // Taken before any reclassification or removal, so the code unicity check sees every
            // incoming added and updated islet, even ones later dropped.
            IsletCollection allEntities = [.. addedEntitiesList.Union(updatedEntitiesList)];

            // IdsToLoad collects ids of islets held back from the update; they are reloaded from
            // the store and returned for refresh.
            IsletFilter isletFilter = new IsletFilter()
            {
                FilterInfoLevels = FilterInfoLevels.LandUnits,
                SyncFilter = new SyncFilter()
                {
                    IdsToLoad = new List<Guid>()
                }
            };

            CommonRuleService commonRuleService = new CommonRuleService();
            IsletRuleService isletRuleService = new IsletRuleService();
            IsletDalService dalService = new IsletDalService();
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // Reset to None after the additions, once every service call made here has run.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

            // On commence par supprimer les entités supprimées en PV
            if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(deletedEntityIdsList))
            {
                tmpBusinessResult = new BusinessResult();
                // Keeps only ids still present in PV.Islet.
                deletedEntityIdsList = commonRuleService.GetExistingIds(deletedEntityIdsList, "PV.Islet", nameof(Islet.Id), businessResult: tmpBusinessResult);
                businessResult.Merge(tmpBusinessResult);

                IsletFilter loadFilter = IsletFilter.CreateFromIds(deletedEntityIdsList);
                // Restricts to one islet kind: Etablissement when the concept is
                // PrincipalFarmingPlace, Chai otherwise. An existing Chai id under
                // PrincipalFarmingPlace is therefore not deleted.
                loadFilter.PVIsletKinds = syncContext.SyncConcept == SyncConcept.PrincipalFarmingPlace ? PVIsletKinds.Etablissement : PVIsletKinds.Chai;
                // This filtered list also feeds DeletedEntitiesCount in the result.
                deletedEntityIdsList = IsletDalService.LoadNoSync(loadFilter, null, businessResult).Select(item => item.Id).ToList();

                if (businessResult.IsSuccess && deletedEntityIdsList.Count > 0)
                {
                    businessResult.Merge(dalService.DeleteIslets(deletedEntityIdsList, isletFilter));
                }
            }

            // Lorsque l'entité à ajouter existe déjà, elle est ajoutée dans la liste des entités à modifier
            if (EnumerableHelper.IsNotNullOrEmpty(addedEntitiesList.Select(item => item.Id).ToList()))
            {
                tmpBusinessResult = new BusinessResult();
                // Example: added islets A and B with only A already stored gives existingIsletIds
                // = [A]; A moves to the update list and B stays an addition.
                existingIsletIds = new CommonRuleService().GetExistingIds(addedEntitiesList.Select(item => item.Id).ToList(), "PV.Islet", nameof(Islet.Id), businessResult: tmpBusinessResult);
                businessResult.Merge(tmpBusinessResult);
            }

            if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(existingIsletIds))
            {
                updatedEntitiesList.AddRange(addedEntitiesList.Where(item => existingIsletIds.Contains(item.Id)));
                addedEntitiesList.RemoveAll(item => existingIsletIds.Contains(item.Id));
            }

            tmpBusinessResult = new BusinessResult();
            // Islets just moved from the added list exist, so only genuine updates can appear
            // here.
            List<Guid> unexistingIds = commonRuleService.GetUnexistingIds(updatedEntitiesList.Select(item => item.Id).ToList(), "PV.Islet", nameof(Islet.Id), businessResult: tmpBusinessResult);
            businessResult.Merge(tmpBusinessResult);

            if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(unexistingIds))
            {
                // Lorsqu'une entité à modifier n'existe pas, elle est ajoutée dans la liste des entités à supprimer
                entityIdsToDelete.AddRange(updatedEntitiesList.Where(item => unexistingIds.Contains(item.Id)).Select(item => item.Id));

                // Each missing islet gets a DeletedModified sync message and its id goes back in
                // EntityIdsToDelete.
                foreach (Islet islet in updatedEntitiesList.Where(item => unexistingIds.Contains(item.Id)))
                {
                    isletRuleService.SyncIsletRuleService.AddBusinessSyncMessage(islet, new SyncIsletMessageParameters()
                    {
                        MessageId = "Core.Parcels.Islet.Message.DeletedModifiedSyncMessage",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified,
                    }, businessResult: businessResult);
                }

                updatedEntitiesList.RemoveAll(item => unexistingIds.Contains(item.Id));
            }

            tmpBusinessResult = new BusinessResult();
            // Both lists share one result; each warning's EntityRefKey must hold the islet Id as a
            // Guid for the cast below.
            isletRuleService.CheckLinkedData(addedEntitiesList, tmpBusinessResult);
            isletRuleService.CheckLinkedData(updatedEntitiesList, tmpBusinessResult);
            if (EnumerableHelper.IsNotNullOrEmpty(tmpBusinessResult.AllWarnings()))
            {
                foreach (BusinessViolation warning in tmpBusinessResult.AllWarnings())
                {
                    Guid isletId = (Guid)warning.EntityRefKey[nameof(Islet.Id)];

                    if (EnumerableHelper.IsNotNullOrEmpty(addedEntitiesList))
                    {
                        if (addedEntitiesList.Select(item => item.Id).Contains(isletId))
                        {
                            // An added islet with a linked-data warning is not created, and its id
                            // is returned for deletion.
                            entityIdsToDelete.Add(isletId);
                            addedEntitiesList.RemoveAll(item => item.Id == isletId);
                        }
                    }

                    if (EnumerableHelper.IsNotNullOrEmpty(updatedEntitiesList))
                    {
                        if (updatedEntitiesList.Select(item => item.Id).Contains(isletId))
                        {
                            // An updated islet with a warning is queued for reload. It is removed
                            // from the update only when the context is not updating conflicted
                            // data.
                            isletFilter.SyncFilter.IdsToLoad.Add(isletId);
                        }
                    }
                }
            }

            businessResult.Merge(tmpBusinessResult);

            // Puis on modifie le reste
            if (!syncContext.IsUpdatingConflictedData)
            {
                ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;
                foreach (Islet islet in updatedEntitiesList)
                {
                    tmpBusinessResult = new BusinessResult();
                    // A farm warning holds the islet back from the update and queues it for
                    // reload; its warnings join the overall result.
                    isletRuleService.CheckAllowedUpdateFarm(islet, tmpBusinessResult);
                    if (EnumerableHelper.IsNotNullOrEmpty(tmpBusinessResult.AllWarnings()))
                    {
                        isletFilter.SyncFilter.IdsToLoad.Add(islet.Id);
                        businessResult.Merge(tmpBusinessResult);
                    }
                }

                // Removes every queued islet, both from the linked-data check and from this farm
                // check.
                updatedEntitiesList.RemoveAll(item => isletFilter.SyncFilter.IdsToLoad.Contains(item.Id));
            }

            tmpBusinessResult = new BusinessResult();
            // The rights loaded here are passed to every code unicity check.
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, tmpBusinessResult, false);
            businessResult.Merge(tmpBusinessResult);

            // Contrôle d'unicité au code
            foreach (Islet islet in allEntities)
            {
                tmpBusinessResult = new BusinessResult();
                // Each islet is checked on its own. On failure the original code is kept for the
                // message's OldValue before SetUnicity runs against islets of the same farm and
                // harvest year.
                CheckCodeUnicity.Run(islet.Yield().ToList(), null, tmpBusinessResult, functionManager);
                if (!tmpBusinessResult.IsSuccess)
                {
                    int? islet2Code = islet.Code;
                    tmpBusinessResult = new BusinessResult();
                    isletRuleService.SetUnicity(islet, new IsletCollection(allEntities.Where(item => item.FarmId == islet.FarmId).Where(item => item.HarvestYearId == islet.HarvestYearId)), tmpBusinessResult);
                    businessResult.Merge(tmpBusinessResult);
                    // Tests the overall result, so any earlier failure suppresses the refresh and
                    // message for this and every later clashing islet.
                    if (businessResult.IsSuccess)
                    {
                        entitiesToRefresh.Add(islet);
                        isletRuleService.SyncIsletRuleService.AddBusinessSyncMessage(islet, new SyncIsletMessageParameters()
                        {
                            MessageId = "Core.Parcels.Islet.Message.DeletedExistingIsletCodeSyncMessage",
                            ErrorKind = BusinessErrorKindsPV.Sync.IsletRef.DeletedExistingIsletCode,
                            OldValue = islet2Code.HasValue ? islet2Code.Value.ToString(CultureInfo.CurrentCulture) : null
                        }, businessResult: businessResult);
                    }
                }
            }

            if (isletFilter.SyncFilter.IdsToLoad.Any())
            {
                // Reloads held-back islets by id with farm ids cleared and the same kind
                // restriction as the deletion step.
                IsletFilter filter = new IsletFilter();
                filter.Ids = new HashSet<Guid>(isletFilter.SyncFilter.IdsToLoad);
                filter.DefaultFilterSettings = new DefaultFilterSettings();
                filter.DefaultFilterSettings.FarmIds = null;
                filter.DefaultFilterSettings.FarmGroupIds = isletFilter.SyncFilter.FarmGroupIds;
                filter.PVIsletKinds = syncContext.SyncConcept == SyncConcept.PrincipalFarmingPlace ? PVIsletKinds.Etablissement : PVIsletKinds.Chai;

                IsletCollection loadedIslets = IsletDalService.LoadNoSync(filter, null, businessResult);
                if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(loadedIslets))
                {
                    // Stored copies replace any refresh entry with the same id, so a renumbered
                    // islet that was also held back is returned as stored.
                    entitiesToRefresh.RemoveAll(item => loadedIslets.Select(item1 => item1.Id).Contains(item.Id));
                    entitiesToRefresh.AddRange(loadedIslets);
                }
            }

            // Modification
            if (businessResult.IsSuccess && updatedEntitiesList.Any())
            {
                tmpBusinessResult = new BusinessResult();
                // The update passes an empty map object list and Guid.Empty.
                IsletDalService.UpdateIslets(updatedEntitiesList, new List<PVMapObject>(), Guid.Empty, tmpBusinessResult);
                businessResult.Merge(tmpBusinessResult);
            }

            // Création
            if (businessResult.IsSuccess && addedEntitiesList.Any())
            {
                tmpBusinessResult = new BusinessResult();
                // Additions run after updates and only while the overall result is still
                // successful.
                tmpBusinessResult.Merge(dalService.AddIslets(addedEntitiesList, null));
                businessResult.Merge(tmpBusinessResult);
            }

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.None;

            // Liste des entités modifiées à sauvegarder
            result.EntitiesToUpdate = entitiesToRefresh;

            // Liste des ID des entités supprimées à supprimer
            result.EntityIdsToDelete = entityIdsToDelete;

            // Eventuelles infos complémentaires concernant les éléments synchronisés
            result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts reflect the lists after reclassification. The deleted count is the ids that
            // passed the existence and kind filters, whatever the outcome of DeleteIslets.
            result.SynchronizedElementsInfos.AddedEntitiesCount = addedEntitiesList.Count;
            result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedEntityIdsList.Count;
            result.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedEntitiesList.Count;

            return result;
        }

        /// <summary>
        /// Adds a "join" to joinCTTables of SyncSqlQuery.
        /// </summary>
        /// <param name="syncContext">The synchronization context.</param>
        /// <returns> The liste of "join".</returns>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // The join is fixed and ignores syncContext; it links each islet to its farm on FarmId
            // and DomainId so farm-based filters can apply.
            return "   INNER JOIN PV.Farm ON (PV.Islet.FarmId = PV.Farm.FarmId AND PV.Farm.DomainId = PV.Islet.DomainId)";
        }

        /// <summary>
        /// Adds a filter to filterCTTables of SyncSqlQuery.
        /// </summary>
        /// <param name="syncContext">The synchronization context.</param>
        /// <returns> The hashtable of filter for ID and Deleted CTtables</returns>

        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Builds the farm-group filters against PV.Farm, one query text per SyncVersion, which
            // is why the join above is required.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
    }
}
