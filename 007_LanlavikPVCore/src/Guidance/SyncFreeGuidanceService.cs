using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data.Internal;


namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Service de synchronisation des consignes libres
    /// </summary>
    public class SyncFreeGuidanceService : SyncServiceBase, ISyncFreeGuidanceService
    {
        #region ISyncService Members

        /// <summary>
        /// Méthode permettant de récupérer les consignes libres à envoyer
        /// </summary>
        /// <remarks>
        /// Attention, une implémentation de AddJoinCTTable/AddFilterCTTable est nécessaire si ce Load utilise directement des Actions
        /// sans prendre en compte les CT Tables.
        /// </remarks>
        /// <param name="syncContext">Le contexte de synchronisation</param>
        /// <param name="addedEntities">Les entités ajoutées</param>
        /// <param name="updatedEntities">Les entités modifiées</param>
        /// <param name="deletedEntityIds">Les identifiants des entités supprimées</param>
        /// <param name="businessResult"> Résultat du chargement des données </param>
        /// <returns>Le contexte de synchronisator</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Each block below runs only when the context carries a last id for that kind of
            // change, and the update and delete loads are skipped once an earlier load has failed.
            // Outputs start as empty collections, so a skipped step still returns something
            // enumerable.
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            FreeGuidanceDalService freeGuidanceDalService = new FreeGuidanceDalService();
            GuidanceFilter guidanceFilter = new GuidanceFilter();

            addedEntities = new FreeGuidanceCollection();
            updatedEntities = new FreeGuidanceCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            guidanceFilter.FilterInfoLevels = FilterInfoLevels.Synchronization;
            guidanceFilter.SyncFilter = syncContext.Parameters;
            // The DAL load reads the shared static context. Its SyncAction is what makes the same
            // LoadFreeGuidances call return created, updated or deleted rows, so the action must
            // be set before each call.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            BusinessResult<FreeGuidanceCollection> addedFreeGuidancesBusinessResult;
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Create;
                addedFreeGuidancesBusinessResult = freeGuidanceDalService.LoadFreeGuidances(LoadingLevel.Advanced, null, guidanceFilter, null);
                addedEntities = addedFreeGuidancesBusinessResult.Value;
                businessResult.Merge(addedFreeGuidancesBusinessResult);
            }
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;

                addedFreeGuidancesBusinessResult = freeGuidanceDalService.LoadFreeGuidances(LoadingLevel.Advanced, null, guidanceFilter, null);
                updatedEntities = addedFreeGuidancesBusinessResult.Value;
                businessResult.Merge(addedFreeGuidancesBusinessResult);
            }
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                addedFreeGuidancesBusinessResult = freeGuidanceDalService.LoadFreeGuidances(LoadingLevel.Advanced, null, guidanceFilter, null);
                FreeGuidanceCollection deletedFreeGuidances = addedFreeGuidancesBusinessResult.Value;
                // Only the ids of deleted items are passed on. For example, three loaded deleted
                // guidances become a list of three Guids.
                deletedEntityIds = deletedFreeGuidances.Select(item => item.Id).ToList();
                businessResult.Merge(addedFreeGuidancesBusinessResult);
            }
            return syncContext;
        }

        /// <summary>
        /// Méthode permettant d'envoyer les consignes libres
        /// </summary>
        /// <param name="syncContext">Le contexte de synchronisation</param>
        /// <param name="updatedEntities">Les entités modifiées</param>
        /// <param name="addedEntities">Les entités ajoutées</param>
        /// <param name="deletedEntityIds">Les identifiants des entités supprimées</param>
        /// <param name="switchedEntityIds">Identifiants remplacés</param>
        /// <param name="businessResult">Le résultat de l'appel</param>
        /// <returns>Le résultat de la synchronisation</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
            ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
            ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

            UpdateDataResult updateDataResult = new UpdateDataResult();
            BusinessResult subBusinessResult;
            FreeGuidanceCollection freeGuidancesToAdd = new FreeGuidanceCollection(addedEntities.Cast<FreeGuidance>().ToList());
            FreeGuidanceCollection freeGuidancesToUpdate = new FreeGuidanceCollection(updatedEntities.Cast<FreeGuidance>().ToList());
            FreeGuidanceCollection freeGuidancesToLoad = new FreeGuidanceCollection();
            // The ids in this list and in freeGuidanceIdsInCurrentYearToLoad are never the same
            // list. Items dropped by CheckLinkedData go into the second list and are not deleted
            // here.
            List<Guid> freeGuidanceIdsToDelete = deletedEntityIds.Cast<Guid>().ToList();
            List<Guid> freeGuidanceIdsInCurrentYearToLoad = new List<Guid>();

            GuidanceFilter guidanceFilter = new GuidanceFilter();
            businessResult = new BusinessResult();
            guidanceFilter.FilterInfoLevels = FilterInfoLevels.Synchronization;
            guidanceFilter.SyncFilter = new SyncFilter() { IdsToLoad = freeGuidanceIdsInCurrentYearToLoad };
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // The caller kind is set to external synchronization for the writes below and reset to
            // Default before returning. An exception thrown in between leaves it set, because
            // there is no finally block.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.ExternalSynchronization;

            // Deletions run first. This check is always true at this point, because the result was
            // just created.
            if (businessResult.IsSuccess && freeGuidanceIdsToDelete.IsNotNullOrEmpty())
            {
                subBusinessResult = DeleteItems(freeGuidanceIdsToDelete, guidanceFilter);
                businessResult.Merge(subBusinessResult);
            }
            // The order matters. CheckExistingItems moves already known "added" items into the
            // update set before CheckLinkedData and the plot checks run on both sets.
            subBusinessResult = CheckExistingItems(freeGuidancesToAdd, freeGuidancesToUpdate);
            businessResult.Merge(subBusinessResult);
            subBusinessResult = CheckLinkedData(freeGuidancesToAdd, freeGuidancesToUpdate, freeGuidanceIdsInCurrentYearToLoad);
            businessResult.Merge(subBusinessResult);
            // IdsToLoad is the list filled by CheckLinkedData, so UpdateItems runs only when
            // guidances were dropped there.
            if (guidanceFilter.SyncFilter.IdsToLoad.Any())
            {
                subBusinessResult = UpdateItems(freeGuidancesToUpdate, guidanceFilter, syncContext);
                businessResult.Merge(subBusinessResult);
            }
            // Updates are applied before adds, and each step is skipped if any earlier step
            // failed. The counts below are taken after the lists were filtered in place, even when
            // a step was skipped.
            if (businessResult.IsSuccess && freeGuidancesToUpdate.IsNotNullOrEmpty())
            {
                subBusinessResult = UpdateFreeGuidances(freeGuidancesToUpdate, guidanceFilter);
                businessResult.Merge(subBusinessResult);
            }
            if (businessResult.IsSuccess && freeGuidancesToAdd.IsNotNullOrEmpty())
            {
                subBusinessResult = AddFreeGuidances(freeGuidancesToAdd, guidanceFilter);
                businessResult.Merge(subBusinessResult);
            }
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Default;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = freeGuidancesToAdd.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = freeGuidanceIdsToDelete.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = freeGuidancesToUpdate.Count;

            return updateDataResult;
        }
        #endregion

        #region Private Methods
        /// <summary>
        ///  Ajout des consignes libres.
        /// </summary>
        /// <param name="addedFreeGuidances">Consignes libres à ajouter.</param>
        /// <param name="guidanceFilter">Filtre utilisé.</param>
        /// <returns>Le résultat de l'opération.</returns>
        private static BusinessResult AddFreeGuidances(FreeGuidanceCollection addedFreeGuidances, GuidanceFilter guidanceFilter)
        {
            List<Guid> plotIds;
            GuidanceParameters guidanceParameters;

            CommonRuleService commonRuleService = new CommonRuleService();
            BusinessResult businessResult = new BusinessResult();
            FreeGuidanceDalService freeGuidanceDalService = new FreeGuidanceDalService();

            // Guidances without a plot are excluded from the existence query and then removed. A
            // guidance is kept only if its plot id exists in PV.Plot.
            plotIds = addedFreeGuidances
                .Where(g => !g.PlotId.IsNullOrEmpty())
                .Select(g => g.PlotId.Value).ToList();

            List<Guid> unExistingIds = commonRuleService.GetUnexistingIds
                                (
                                    plotIds,
                                    "PV.Plot",
                                    "Id",
                                    null,
                                    businessResult
                                );

            // Removal changes the caller's collection, so AddedEntitiesCount in UpdateData reports
            // only what was actually sent.
            addedFreeGuidances.RemoveAll(g => g.PlotId.HasValue && unExistingIds.Contains(g.PlotId.Value));
            addedFreeGuidances.RemoveAll(g => g.PlotId.IsNullOrEmpty());

            guidanceParameters = freeGuidanceDalService.GetFreeGuidanceParameters(addedFreeGuidances);
            // This assignment replaces the result that GetUnexistingIds wrote into, so any
            // violation from the plot check is not returned.
            businessResult = freeGuidanceDalService.AddFreeGuidances(
                guidanceFilter,
                addedFreeGuidances,
                guidanceParameters.GuidanceGeometries,
                guidanceParameters.ReferenceLineGeometries,
                guidanceParameters.GuidancePointGeometries, Guid.Empty);

            return businessResult;
        }

        /// <summary>
        ///  Mise a jour des consignes libres.
        /// </summary>
        /// <param name="updatedFreeGuidances">Consignes libres à mettre à jour</param>
        /// <param name="guidanceFilter">Filtre utilisé.</param>
        /// <returns>Le résultat de l'opération.</returns>
        private static BusinessResult UpdateFreeGuidances(FreeGuidanceCollection updatedFreeGuidances, GuidanceFilter guidanceFilter)
        {
            GuidanceParameters guidanceParameters;

            FreeGuidanceDalService freeGuidanceDalService = new FreeGuidanceDalService();
            CommonRuleService commonRuleService = new CommonRuleService();
            BusinessResult businessResult = new BusinessResult();

            List<Guid> plotIds = updatedFreeGuidances
                .Where(g => !g.PlotId.IsNullOrEmpty())
                .Select(g => g.PlotId.Value).ToList();

            List<Guid> unExistingIds = commonRuleService.GetUnexistingIds
                                (
                                    plotIds,
                                    "PV.Plot",
                                    "Id",
                                    null,
                                    businessResult
                                );

            // The same plot filtering as for adds. Because the collection is filtered in place,
            // UpdatedEntitiesCount reflects only the survivors.
            updatedFreeGuidances.RemoveAll(g => g.PlotId.HasValue && unExistingIds.Contains(g.PlotId.Value));
            updatedFreeGuidances.RemoveAll(g => g.PlotId.IsNullOrEmpty());

            guidanceParameters = freeGuidanceDalService.GetFreeGuidanceParameters(updatedFreeGuidances);
            // This assignment overwrites the result filled by the plot existence check.
            businessResult = freeGuidanceDalService.UpdateFreeGuidances(
                guidanceFilter,
                updatedFreeGuidances,
                guidanceParameters.GuidanceGeometries,
                guidanceParameters.ReferenceLineGeometries,
                guidanceParameters.GuidancePointGeometries, Guid.Empty);

            return businessResult;
        }

        /// <summary>
        ///  Supprime des entités.
        /// </summary>
        /// <param name="deletedFreeGuidanceIds">Identifiants des entités supprimées</param>
        /// <param name="guidanceFilter"> context utilisé pour le trackeur</param>
        /// <returns>Le résultat de l'opération.</returns>
        private static BusinessResult DeleteItems(List<Guid> deletedFreeGuidanceIds, GuidanceFilter guidanceFilter)
        {
            BusinessResult businessResult = new BusinessResult();
            BusinessResult subBusinessResult = new BusinessResult();

            // Only ids still present in PV.FreeGuidance are deleted. Ids already gone are dropped
            // without an error.
            deletedFreeGuidanceIds = new CommonRuleService().GetExistingIds
                (deletedFreeGuidanceIds, "PV.FreeGuidance", "FreeGuideId", null, subBusinessResult);

            businessResult.Merge(subBusinessResult);
            if (businessResult.IsSuccess)
            {
                subBusinessResult = new GuidanceDalService().DeleteGuidances(guidanceFilter, deletedFreeGuidanceIds);
                businessResult.Merge(subBusinessResult);
            }
            return businessResult;
        }

        ///<summary>
        /// Méthode qui contrôle les différentes consignes à ajouter et à mettre à jour.
        ///</summary>
        ///<param name="addedFreeGuidances">La variable contenant les consignes libres à ajouter.</param>
        ///<param name="updatedFreeGuidances">La variable ontenant les consignes libres à mettre à jour.</param>
        ///<returns>Le résultat de l'opération.</returns>
        private static BusinessResult CheckExistingItems(FreeGuidanceCollection addedFreeGuidances, FreeGuidanceCollection updatedFreeGuidances)
        {
            BusinessResult businessResult = new BusinessResult();
            List<Guid> existingFreeGuidanceIds = null;
            BusinessResult subBusinessResult;

            // An id that already exists in the target is treated as an update, not an insert. For
            // example, 5 added items with 2 known ids leave 3 adds, and the 2 are appended to the
            // updates.
            List<Guid> addedFreeGuidancesIds = addedFreeGuidances.Select(item => item.Id).ToList();

            if (addedFreeGuidancesIds != null && addedFreeGuidancesIds.Any())
            {
                subBusinessResult = new BusinessResult();
                existingFreeGuidanceIds = new CommonRuleService().GetExistingIds
                    (addedFreeGuidancesIds, "PV.FreeGuidance", "FreeGuideId", null, subBusinessResult);
                businessResult.Merge(subBusinessResult);
            }

            if (businessResult.IsSuccess && existingFreeGuidanceIds != null && existingFreeGuidanceIds.Any())
            {
                // AddRange must run before RemoveAll. Otherwise the known items would be gone
                // before they could be moved.
                updatedFreeGuidances.AddRange(addedFreeGuidances.Where(item => existingFreeGuidanceIds.Contains(item.Id)));
                addedFreeGuidances.RemoveAll(item => existingFreeGuidanceIds.Contains(item.Id));
            }
            return businessResult;
        }

        private static BusinessResult CheckLinkedData(FreeGuidanceCollection addedFreeGuidances, FreeGuidanceCollection updatedFreeGuidances, List<Guid> freeGuidanceIdsToDelete)
        {
            BusinessResult businessResult = new BusinessResult();
            FreeGuidanceRuleService freeGuidanceRuleService = new FreeGuidanceRuleService();

            BusinessResult subBusinessResult = freeGuidanceRuleService.CheckLinkedData(addedFreeGuidances);
            businessResult.Merge(subBusinessResult);

            subBusinessResult = freeGuidanceRuleService.CheckLinkedData(updatedFreeGuidances);
            businessResult.Merge(subBusinessResult);

            // Every warning is assumed to carry a Guid under the "Id" key of EntityRefKey. Any
            // other value makes the cast throw.
            if (businessResult.AllWarnings() != null && businessResult.AllWarnings().Any())
            {
                foreach (BusinessViolation warning in businessResult.AllWarnings())
                {
                    Guid freeGuidanceId = (Guid)warning.EntityRefKey["Id"];

                    if (addedFreeGuidances != null && addedFreeGuidances.Any())
                    {
                        // An item whose linked data raised a warning is removed from both sets and
                        // its id is recorded in the list passed as the third argument.
                        if (addedFreeGuidances.Select(item => item.Id).Contains(freeGuidanceId))
                        {
                            freeGuidanceIdsToDelete.Add(freeGuidanceId);

                            addedFreeGuidances.RemoveAll(item => item.Id == freeGuidanceId);
                        }
                    }
                    if (updatedFreeGuidances != null && updatedFreeGuidances.Any())
                    {
                        if (updatedFreeGuidances.Select(item => item.Id).Contains(freeGuidanceId))
                        {
                            freeGuidanceIdsToDelete.Add(freeGuidanceId);

                            updatedFreeGuidances.RemoveAll(item => item.Id == freeGuidanceId);
                        }
                    }
                }
                // Only the HarvestYearDeleted kind is cleared, so those warnings do not fail the
                // sync. Other violations stay in the result.
                businessResult.Clear(BusinessErrorKindsPV.Sync.GuidanceRef.HarvestYearDeleted);
            }
            return businessResult;
        }

        ///<summary>
        /// Méthode permettant de charger les entités et de mettre à jour la liste des entités à synchroniser.
        ///</summary>
        /// <param name="freeGuidancesToUpdate">
        /// Permet de stocker les entités à mettre à jour dans la base cible. 
        /// Remplissage de cette liste avec les entités chargées depuis la base source-
        /// </param>
        /// <param name="guidanceFilter">
        /// Le filtre des consignes.
        /// </param>
        /// <param name="syncContext">
        /// Le contexte de synchronisation
        /// </param>
        /// <returns>resultat du chargement dans la base source</returns>
        private static BusinessResult UpdateItems(FreeGuidanceCollection freeGuidancesToUpdate, GuidanceFilter guidanceFilter, SyncContext syncContext)
        {
            BusinessResult businessResult = new BusinessResult();
            //Une génération d'action LoadFreeGuidances de type Sync.Update aura était lancé s'il 
            //il existe un identifiant dans le tableau idsToLoad, dans le cas contraire une génération de type Sync.Create.
            //Les consignes libres doivent être traitées de la même manière, sans pour autant revenir à une génération de type Sync.Create.
            //Il faut donc basculer temporairement sur Sync.Action.None
            BusinessResult<FreeGuidanceCollection> freeGuidancesBusinessResult;
            // The caller's SyncAction and the Synchro loading mode are restored after the load. A
            // throwing load leaves them changed, because there is no finally block.
            SyncAction tmpSyncContext = syncContext.SyncAction;
            syncContext.SyncAction = SyncAction.None;
            // On remet le type de chargement à Sync.LoadingMode.Merge afin de réutiliser les contructeurs de filtre dans la méthode LoadFreeGuidances.
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Merge;
            freeGuidancesBusinessResult = new FreeGuidanceDalService().LoadFreeGuidances(LoadingLevel.Advanced, null, guidanceFilter, null);
            FreeGuidanceCollection loadedFreeGuidances = freeGuidancesBusinessResult.Value;
            businessResult.Merge(freeGuidancesBusinessResult);
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Synchro;
            syncContext.SyncAction = tmpSyncContext;

            if (businessResult.IsSuccess && loadedFreeGuidances != null && loadedFreeGuidances.Any())
            {
                // Loaded items replace any entries with the same id, so each id appears once and
                // the source version wins.
                freeGuidancesToUpdate.RemoveAll(item => loadedFreeGuidances.Select(item1 => item1.Id).Contains(item.Id));
                freeGuidancesToUpdate.AddRange(loadedFreeGuidances);
            }
            return businessResult;
        }
        #endregion
        #region AddJoinCTTable & AddFilterCTTable

        /// <summary>
        /// Permet de rajouter des vues dans le SyncJoinCTTable de SyncSqlQueryService.
        /// </summary>
        /// <param name="syncContext">Le SyncContext.</param>
        /// <returns>La jointure entre les consignes - Exploitation et Exploitation - Groupe</returns>
        public new static string AddJoinCTTable(SyncContext syncContext)
        {
            // The trailing empty statement has no effect. The join limits change tracking to
            // guidances whose farm matches on both FarmId and DomainId.
            return $"   {"INNER JOIN PV.Farm ON (PV.FreeGuidance.FarmId = PV.Farm.FarmId AND PV.FreeGuidance.DomainId = PV.Farm.DomainId)"}"; ;
        }

        /// <summary>
        /// Permet de rajouter des filtres aux vues dans le SyncCTTableFilterDictionary de SyncSqlQueryService.
        /// </summary>
        /// <param name="syncContext">Le SyncContext synchronisation.</param>
        /// <returns>Le dictionnaire ayant pour clé la version de synchro stocké dans <see cref="SyncVersion"/> pour
        /// ajouter les conditions sur l'appartenance à l'exploitation ou au groupe superviseur.</returns>
        public static new Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // This returns one filter query per SyncVersion that restricts rows by farm or
            // supervising group through the PV.Farm alias joined above.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm");
        }

        #endregion
    }
}
