#region Usings
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

#endregion Usings

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Classe de service de synchro des causes d'exclusion de plan d'épandage.
    /// </summary>
    public class SyncExclusionCauseService : SyncServiceBase, ISyncExclusionCauseService
    {
        #region Public methods

        /// <summary>
        /// Charge les données de synchronisation de synchronisation patches.
        /// </summary>
        /// <param name="syncContext">Le contexte de synchronisation patches.</param>
        /// <param name="addedEntities">Created ou updated entities</param>
        /// <param name="updatedEntities">Updated entities.</param>
        /// <param name="deletedEntityIds">Entity Ids deleted.</param>
        /// <param name="businessResult">Le résultat des validations.</param>
        /// <returns>Le contexte de synchronisation.</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // The three loads run in a fixed order: created, updated, then deleted. Each later
            // load runs only if the earlier ones succeeded, so a failure leaves the later out
            // lists empty.
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

            var exclusionCauseDalService = new ExclusionCauseDalService();

            var filter = new ExclusionCauseFilter();

            addedEntities = new List<ExclusionCause>();
            updatedEntities = new List<ExclusionCause>();
            deletedEntityIds = new List<Guid>();

            businessResult = new BusinessResult();

            filter.FilterInfoLevels = FilterInfoLevels.SynchroPatches;
            filter.SyncFilter = syncContext.Parameters;

            // The DAL reads the sync context and its SyncAction from this static, so it must be
            // set before any Load call.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // récupération des entités ajoutées
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.LoadCreated;
                // initialisation résultat métier
                exclusionCauseDalService.Br = new BusinessResult();
                // The same filter serves all three loads. Only CurrentSyncContext.SyncAction tells
                // the DAL which set to return.
                addedEntities = exclusionCauseDalService.Load(filter);
                businessResult.Merge(exclusionCauseDalService.Br);
            }

            // synchro des entités modifiées
            // Premier chargement s'il n'y pas de dernière synchro
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.LoadUpdated;
                // initialisation résultat métier
                exclusionCauseDalService.Br = new BusinessResult();
                updatedEntities = exclusionCauseDalService.Load(filter);
                businessResult.Merge(exclusionCauseDalService.Br);
            }

            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.LoadDeleted;
                exclusionCauseDalService.Br = new BusinessResult();
                var deletedEntities = exclusionCauseDalService.Load(filter);

                // Deletions are reported by id only, so the loaded entities are reduced to their
                // Ids.
                deletedEntityIds = deletedEntities.Select(item => item.Id).ToList();

                businessResult.Merge(exclusionCauseDalService.Br);
            }

            return syncContext;
        }

        /// <summary>
        /// Met à jour la base de données a partir des données synchronisées.
        /// </summary>
        /// <param name="syncContext">Le contexte de synchronisation.</param>
        /// <param name="addedEntities">Added entities.</param>
        /// <param name="updatedEntities">Updated entities.</param>
        /// <param name="deletedEntityIds">Deleted entities.</param>
        /// <param name="switchedEntityIds">Switched entity Ids.</param>
        /// <param name="businessResult">La propriété business result.</param>
        /// <returns>Le résultat de la mise a jour.</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
            ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
            ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

            var syncSummary = new UpdateDataResult();

            var addedExclusionCauses = new List<ExclusionCause>(addedEntities.Cast<ExclusionCause>());
            var updatedExclusionCauses = new List<ExclusionCause>(updatedEntities.Cast<ExclusionCause>());
            var deletedExclusionCauseIds = deletedEntityIds.Cast<Guid>().ToList();
            var exclusionCauseIdsToDelete = new List<Guid>();

            var exclusionCauseFilter = new ExclusionCauseFilter();
            var exclusionCauseDalService = new ExclusionCauseDalService();
            businessResult = new BusinessResult();

            exclusionCauseFilter.FilterInfoLevels = FilterInfoLevels.SynchroPatches;
            exclusionCauseFilter.SyncFilter = new SyncFilter() { IdsToLoad = new List<Guid>() };
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // The caller kind is Synchro only for the writes below. It is set back to Unknown
            // before returning, but not if an exception escapes in between.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchro;

            // Suppression des entitées
            if (businessResult.IsSuccess && deletedExclusionCauseIds.IsNotNullOrEmpty())
            {
                BusinessResult localBusinessResult = DeleteItems(deletedExclusionCauseIds);
                businessResult.Merge(localBusinessResult);
            }

            // Contrôle des données existantes
            BusinessResult businessResultCheckExisting = CheckExistingItems(addedExclusionCauses, updatedExclusionCauses);
            businessResult.Merge(businessResultCheckExisting);

            // Contrôle des données liées
            BusinessResult businessResultLinkedData = CheckLinkedData(addedExclusionCauses, updatedExclusionCauses, exclusionCauseIdsToDelete, exclusionCauseFilter);
            businessResult.Merge(businessResultLinkedData);

            // Mise à jour des données.
            // Modification
            if (businessResult.IsSuccess && updatedExclusionCauses.IsNotNullOrEmpty())
            {
                // Modification if data is OK
                exclusionCauseDalService.Br = new BusinessResult();
                exclusionCauseDalService.Update(updatedExclusionCauses);
                businessResult.Merge(exclusionCauseDalService.Br);
            }

            // Création.
            if (businessResult.IsSuccess && addedExclusionCauses.IsNotNullOrEmpty())
            {
                // Création if data is OK
                exclusionCauseDalService.Br = new BusinessResult();
                exclusionCauseDalService.Add(addedExclusionCauses);
                businessResult.Merge(exclusionCauseDalService.Br);
            }

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Unknown;

            // Update Sync Summary.
            syncSummary.EntityIdsToDelete = exclusionCauseIdsToDelete;
            syncSummary.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            syncSummary.SynchronizedElementsInfos.AddedEntitiesCount = addedExclusionCauses.Count;
            syncSummary.SynchronizedElementsInfos.DeletedEntitiesCount = deletedExclusionCauseIds.Count;
            syncSummary.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedExclusionCauses.Count;

            return syncSummary;
        }

        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Supprime les données passées en paramètre.
        /// </summary>
        /// <param name="deletedExclusionCauseIds">Les ids des données supprimées.</param>
        /// <returns>Le résultat métier de la suppression.</returns>
        private static BusinessResult DeleteItems(List<Guid> deletedExclusionCauseIds)
        {
            BusinessResult result = new BusinessResult();

            BusinessResult localBusinessResult = new BusinessResult();
            // Ids not found in PV.ExclusionCause are dropped first, so deleting an entity that is
            // already gone is not an error.
            deletedExclusionCauseIds = new Common.CommonRuleService().GetExistingIds<Guid>(deletedExclusionCauseIds, "PV.ExclusionCause", "Id", null, localBusinessResult);
            result.Merge(localBusinessResult);

            if (result.IsSuccess)
            {
                // The session commits only through Complete. When the delete reports errors, the
                // session is disposed without Complete.
                using (var ds = new DataAccessSession<SqlDataExceptionHandler<ExclusionCause>>(result))
                {
                    var exclusionCauseDalService = new ExclusionCauseDalService();
                    exclusionCauseDalService.Connect = ds.Connection as Connect;
                    exclusionCauseDalService.Br = new BusinessResult();
                    exclusionCauseDalService.Delete(deletedExclusionCauseIds);
                    result.Merge(exclusionCauseDalService.Br);

                    if (result.IsSuccess)
                    {
                        ds.Complete();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Controles liés aux données existantes
        /// </summary>
        /// <param name="addedExclusionCauses">La liste des causes d'exclusion ajoutés.</param>
        /// <param name="updatedExclusionCauses">La liste des causes d'exclusion modifiés.</param>
        /// <returns>Le résultat métier de la synchronisation.</returns>
        private static BusinessResult CheckExistingItems(List<ExclusionCause> addedExclusionCauses, List<ExclusionCause> updatedExclusionCauses)
        {
            BusinessResult result = new BusinessResult();

            List<Guid> existingExclusionCauseIds = null;
            List<Guid> addedExclusionCauseIds = addedExclusionCauses.Select(item => item.Id).ToList();
            // With no added items the existence query is skipped entirely.
            if (addedExclusionCauseIds != null && addedExclusionCauseIds.Any())
            {
                BusinessResult businessResultCheckExisting = new BusinessResult();
                existingExclusionCauseIds = new Common.CommonRuleService().GetExistingIds<Guid>(addedExclusionCauseIds, "PV.ExclusionCause", "Id", null, businessResultCheckExisting);
                result.Merge(businessResultCheckExisting);
            }

            if (result.IsSuccess && existingExclusionCauseIds != null && existingExclusionCauseIds.Any())
            {
                // An "added" item whose id already exists is treated as an update. The item is
                // appended to updated and removed from added, so it is never inserted twice.
                updatedExclusionCauses.AddRange(addedExclusionCauses.Where(item => existingExclusionCauseIds.Contains(item.Id)));
                addedExclusionCauses.RemoveAll(item => existingExclusionCauseIds.Contains(item.Id));
            }

            return result;
        }

        /// <summary>
        /// Contrôles liés aux données existantes.
        /// </summary>
        /// <param name="addedExclusionCauses">La liste des causes d'exclusion ajoutés.</param>
        /// <param name="updatedExclusionCauses">La liste des causes d'exclusion modifiés.</param>
        /// <param name="exclusionCauseIdsToDelete">La liste des IDs des causes d'exclusion à retirer de la synchro.</param>
        /// <param name="exclusionCauseFilter">Le filtre de recherche.</param>
        /// <returns>Le résultat métier.</returns>
        private static BusinessResult CheckLinkedData(List<ExclusionCause> addedExclusionCauses, List<ExclusionCause> updatedExclusionCauses, List<Guid> exclusionCauseIdsToDelete, ExclusionCauseFilter exclusionCauseFilter)
        {
            Guid exclusionCauseId;
            BusinessResult result = new BusinessResult();

            var exclusionCauseRuleService = new ExclusionCauseRuleService();

            // Contrôle des causes d'exclusion à ajouter
            BusinessResult businessResultAdded = exclusionCauseRuleService.CheckLinkedData(addedExclusionCauses);
            result.Merge(businessResultAdded);

            // Contrôle des causes d'exclusion à modifier
            BusinessResult businessResultUpdated = exclusionCauseRuleService.CheckLinkedData(updatedExclusionCauses);
            result.Merge(businessResultUpdated);

            // Only warnings are used here; errors stay in the result and block the writes later in
            // UpdateData.
            if (result.AllWarnings() != null && result.AllWarnings().Any())
            {
                foreach (Lanlavik.Data.Internal.BusinessViolation violation in result.AllWarnings())
                {
                    // Each warning must carry an entity key with an "Id" holding a Guid, or the
                    // cast throws.
                    exclusionCauseId = (Guid)violation.EntityRefKey["Id"];

                    if (addedExclusionCauses != null && addedExclusionCauses.Any())
                    {
                        if (addedExclusionCauses.Select(item => item.Id).Contains(exclusionCauseId))
                        {
                            // An added item that fails a linked-data check is not created. Its id
                            // is returned as an entity to delete from the sync.
                            exclusionCauseIdsToDelete.Add(exclusionCauseId);
                            addedExclusionCauses.RemoveAll(item => item.Id == exclusionCauseId);
                        }
                    }

                    if (updatedExclusionCauses != null && updatedExclusionCauses.Any())
                    {
                        if (updatedExclusionCauses.Select(item => item.Id).Contains(exclusionCauseId))
                        {
                            // An updated item with a warning is not updated. Its id is queued
                            // in the filter's IdsToLoad.
                            exclusionCauseFilter.SyncFilter.IdsToLoad.Add(exclusionCauseId);
                            updatedExclusionCauses.RemoveAll(item => item.Id == exclusionCauseId);
                        }
                    }
                }
            }
            return result;
        }



        /// <summary>
        /// Ajoute le filtre de structure supplémentaire pour la table de suivi des modifications des causes d'exclusion.
        /// </summary>
        /// <param name="syncContext">Le context de synchronisation incluant les paramètres de synhro.</param>
        /// <returns>La requête additionnel.</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // The change tracking query on PV.ExclusionCause is restricted to the farm groups of
            // the sync context.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.ExclusionCause", true);
        }
        #endregion Private methods
    }
}
