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

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Service lié à la structure Guidance
    /// </summary>
    public class SyncGuidanceService : SyncServiceBase, ISyncGuidanceService
    {
        #region ISyncService Members
        /// <summary>
        /// Charge les données pour la synchronisation (appelé par web service)
        /// </summary>
        /// <param name="syncContext">Le contexte de synchronisation</param>
        /// <param name="addedEntities">La liste des éléments à ajouter</param>
        /// <param name="updatedEntities">La liste des éléments à mettre à jour</param>
        /// <param name="deletedEntityIds">La liste des identifiants des éléments à supprimer</param>
        /// <param name="businessResult">L'objet de retour du web service</param>
        /// <returns>Le contexte de synchronisation modifié</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Contrôle des paramètres d'entrée
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            GuidanceFilter guidanceFilter = new GuidanceFilter();
            addedEntities = new GuidanceCollection();
            updatedEntities = new GuidanceCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();
            BusinessResult<GuidanceCollection> newBusinessResult;

            // filtre avec les informations de chargement
            guidanceFilter.FilterInfoLevels = FilterInfoLevels.Synchro;
            guidanceFilter.SyncFilter = syncContext.Parameters;
            // The DAL calls below read the context through this static property, so it has to be
            // assigned before any load.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            #region ajout
            // Each branch runs only when the context carries a last id for that action; with none
            // set, the matching out collection stays the empty instance created above.
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                // The DAL query reads SyncAction from the shared context, so the same filter and
                // call return adds, updates or deletes depending on this value; it must be set
                // before each load.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Added;

                newBusinessResult = GuidanceDalService.LoadGuidances(LoadingLevel.IdentifierStructureAndPreference, null, guidanceFilter);

                addedEntities = newBusinessResult.Value;
                businessResult.Merge(newBusinessResult);
            }
            #endregion

            #region modification
            // Once a load fails, the later branches are skipped and their out collections stay
            // empty, though the context is still returned.
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;

                newBusinessResult = GuidanceDalService.LoadGuidances(LoadingLevel.IdentifierStructureAndPreference, null, guidanceFilter);

                updatedEntities = newBusinessResult.Value;
                businessResult.Merge(newBusinessResult);
            }
            #endregion

            #region suppression
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Deleted;

                // le niveau de chargement ne fonctionne pas pour les suppressions, donc on charge les guidances puis on ne prend que les ids
                newBusinessResult = GuidanceDalService.LoadGuidances(LoadingLevel.IdentifierStructureAndPreference, null, guidanceFilter);
                GuidanceCollection deletedGuidances = newBusinessResult.Value;
                // Only the ids are sent for deletions, so the loaded entities are reduced to their
                // Id values here.
                deletedEntityIds = deletedGuidances.Select(item => item.Id).ToList();

                businessResult.Merge(newBusinessResult);
            }
            #endregion

            return syncContext;
        }

        /// <summary>
        /// Met à jour les données
        /// </summary>
        /// <param name="syncContext">Le contexte de synchronisation</param>
        /// <param name="addedEntities">La liste des éléments à ajouter</param>
        /// <param name="updatedEntities">La liste des éléments à mettre à jour</param>
        /// <param name="deletedEntityIds">La liste des identifiants des éléments à supprimer</param>
        /// <param name="switchedEntityIds">La liste des propriétés modifiées</param>
        /// <param name="businessResult">L'objet de retour du web service</param>
        /// <returns>Le résultat de mise à jour des données</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // Contrôle des paramètres d'entrée
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            // All three lists are required even when empty; they are cast below without any null
            // handling.
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult result = new UpdateDataResult();
            BusinessResult newBusinessResult;

            // conversion des listes
            GuidanceCollection addedGuidances = new GuidanceCollection(addedEntities.Cast<Common.Guidance.Guidance>().ToList());
            GuidanceCollection updatedGuidances = new GuidanceCollection(updatedEntities.Cast<Common.Guidance.Guidance>().ToList());
            List<Guid> deletedGuidanceIds = deletedEntityIds.Cast<Guid>().ToList();

            // Création du filtre
            GuidanceFilter guidanceFilter = new GuidanceFilter();
            GuidanceDalService guidanceDalService = new GuidanceDalService();
            CommonRuleService commonRuleService = new CommonRuleService();

            businessResult = new BusinessResult();

            // chargement du "filtre": ca ne sera pas utilisé pour le mise a jour mais c'est le seul moyen qu'on avait ici de passer en paramètre la liste des ids des guidances à supprimer
            guidanceFilter.FilterInfoLevels = FilterInfoLevels.Synchro;
            // The ids list is deliberately empty; the filter only carries the Synchro level and is
            // passed through to the DAL calls.
            guidanceFilter.SyncFilter = new SyncFilter()
            {
                IdsToLoad = new List<System.Guid>(),
            };

            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // The caller kind is set to Synchronization for the DAL calls below and reset to None
            // afterwards; an exception thrown in between leaves it as Synchronization.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

            // suppression des guidances
            if (businessResult.IsSuccess && deletedGuidanceIds.IsNotNullOrEmpty())
            {
                // Deletions run first, before adds are moved into updates, and their result gates
                // every later step through IsSuccess.
                newBusinessResult = DeleteItems(deletedGuidanceIds, guidanceFilter);
                businessResult.Merge(newBusinessResult);
            }

            // vérification que les guidances à jour sont bien en base, sinon les mettre dans les guidances à ajouter
            newBusinessResult = CheckExistingItems(addedGuidances, updatedGuidances);
            businessResult.Merge(newBusinessResult);

            // gestion des erreurs si la parcelle n'est pas contenue dans les ajouts ou modification
            if (businessResult.IsSuccess)
            {
                newBusinessResult = new BusinessResult();
                // Entries with a null or empty PlotId are not checked and stay in the list; only
                // those pointing at a plot missing from PV.Plot are dropped.
                List<Guid> plotsUnexistingIds = commonRuleService.GetUnexistingIds(updatedGuidances.Where(g => !GuidHelper.IsNullOrEmpty(g.PlotId)).Select(g => g.PlotId.Value).ToList(), "PV.Plot", "Id", null, newBusinessResult);
                businessResult.Merge(newBusinessResult);

                // si il y a des id qui ne correspondent pas a des parcelles en base et dans les entités a envoyer
                // on ne met pas a jour les guidances qui reference des parcelles inexistantes
                updatedGuidances.RemoveAll(g => g.PlotId.HasValue && plotsUnexistingIds.Contains(g.PlotId.Value));
            }

            if (businessResult.IsSuccess)
            {
                newBusinessResult = new BusinessResult();
                // The same plot check is repeated for adds, so an unknown plot is skipped silently
                // instead of failing the whole import.
                List<Guid> plotsUnexistingIds = commonRuleService.GetUnexistingIds(addedGuidances.Where(g => !GuidHelper.IsNullOrEmpty(g.PlotId)).Select(g => g.PlotId.Value).ToList(), "PV.Plot", "Id", null, newBusinessResult);
                businessResult.Merge(newBusinessResult);

                // si il y a des id qui ne correspondent pas a des parcelles en base et dans les entités a envoyer
                // on ne met pas a jour les guidances qui reference des parcelles inexistantes
                addedGuidances.RemoveAll(g => g.PlotId.HasValue && plotsUnexistingIds.Contains(g.PlotId.Value));
            }

            #region modification des entités
            // mise à jour des guidances
            if (businessResult.IsSuccess && updatedGuidances.IsNotNullOrEmpty())
            {
                // Updates are applied before adds, and a failed update prevents the adds.
                GuidanceParameters parameters = guidanceDalService.GetGuidanceParameters(updatedGuidances);
                newBusinessResult = guidanceDalService.UpdateGuidances(guidanceFilter, updatedGuidances,
                                                                       parameters.GuidanceGeometries, parameters.ReferenceLineGeometries, parameters.GuidancePointGeometries, Guid.Empty,
                                                                       null);
                businessResult.Merge(newBusinessResult);
            }

            // ajout des guidances
            if (businessResult.IsSuccess && addedGuidances.IsNotNullOrEmpty())
            {
                GuidanceParameters parameters = guidanceDalService.GetGuidanceParameters(addedGuidances);
                newBusinessResult = guidanceDalService.AddGuidances(guidanceFilter, addedGuidances,
                                                                    parameters.GuidanceGeometries, parameters.ReferenceLineGeometries, parameters.GuidancePointGeometries, Guid.Empty, false,
                                                                    null);
                businessResult.Merge(newBusinessResult);
            }
            #endregion
            // Reset happens whatever the outcome, so later callers on this context are no longer
            // seen as synchronisation.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.None;

            result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts are taken after the lists were shifted and filtered, and even on failure. For
            // example, 3 adds with 1 already in the database and 1 on an unknown plot give
            // AddedEntitiesCount 1 and one more update.
            result.SynchronizedElementsInfos.AddedEntitiesCount = addedGuidances.Count;
            // This is the number of ids received, not the number that existed and were deleted.
            result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedGuidanceIds.Count;
            result.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedGuidances.Count;

            return result;
        }

        /// <summary>
        /// Supprime les guidances
        /// </summary>
        /// <param name="deletedGuidanceIds">Liste des ids des guidances à supprimer</param>
        /// <param name="guidanceFilter">Le filtre de chargement contenant les données du WS</param>
        private static BusinessResult DeleteItems(List<Guid> deletedGuidanceIds, GuidanceFilter guidanceFilter)
        {
            BusinessResult businessResult = new BusinessResult();
            BusinessResult newBusinessResult = new BusinessResult();

            // on ne garde que les guidances existantes en base
            deletedGuidanceIds = new CommonRuleService().GetExistingIds(deletedGuidanceIds, "PV.Guidance", "Id", null, newBusinessResult);
            businessResult.Merge(newBusinessResult);

            // suppression des guidances
            if (businessResult.IsSuccess)
            {
                newBusinessResult = new GuidanceDalService().DeleteGuidances(guidanceFilter, deletedGuidanceIds, null);
                businessResult.Merge(newBusinessResult);
            }

            return businessResult;
        }

        /// <summary>
        /// Vérifie que les guidances à ajouter n'existent pas déjà en base, sinon les mettre dans les guidances à modifier
        /// </summary>
        /// <param name="addedGuidances">List des guidances à ajouter</param>
        /// <param name="updatedGuidances">List des guidances à modifier</param>
        private static BusinessResult CheckExistingItems(GuidanceCollection addedGuidances, GuidanceCollection updatedGuidances)
        {
            BusinessResult businessResult = new BusinessResult();
            List<Guid> existingGuidanceIds = null;

            // liste des ids des Guidancess à ajouter
            List<Guid> addedGuidanceIds = addedGuidances.Select(item => item.Id).ToList();
            // The null test never fails because ToList always returns a list; an empty add list
            // skips the database lookup.
            if (addedGuidanceIds != null && addedGuidanceIds.Any())
            {
                // on recherche les guidances à ajouter qui existent déjà en base (peut arriver si la synchro est revenue en arrière avant l'ajout en base)
                BusinessResult newBusinessResult = new BusinessResult();
                existingGuidanceIds = new CommonRuleService().GetExistingIds(addedGuidanceIds, "PV.Guidance", "Id", null, newBusinessResult);
                businessResult.Merge(newBusinessResult);
            }

            // If the lookup failed, nothing is moved, and the caller's IsSuccess check stops the
            // later steps.
            if (businessResult.IsSuccess && existingGuidanceIds != null && existingGuidanceIds.Any())
            {
                // pour ceux qui sont déjà existant alors on les passe en modification
                updatedGuidances.AddRange(addedGuidances.Where(item => existingGuidanceIds.Contains(item.Id)));

                // on retire des Guidancess à ajouter ceux qui ont été basculé dans modification
                addedGuidances.RemoveAll(item => existingGuidanceIds.Contains(item.Id));
            }

            return businessResult;
        }
        #endregion
    }
}
