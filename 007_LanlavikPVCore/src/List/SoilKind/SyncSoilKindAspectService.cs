/*
 * Loads the soil kind aspects that the synchronizer reports as added or modified, and writes
 * incoming aspects back to the database. Both methods first store the sync context in the static
 * SyncSqlQueryService.CurrentSyncContext, so every DAL call made afterwards works against that
 * shared context. While loading, the SyncAction set on that context just before each DAL call is
 * the only thing that separates the added-data query from the modified-data query. While writing,
 * incoming adds whose SoilKindId already exists are moved to the update list. Updates then run
 * before adds, and each step runs only if no earlier step recorded a violation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <summary>
    /// Classe de service du synchroniseur pour l'aspect "Type de sol et interventions sur le sol associées".
    /// </summary>
    public class SyncSoilKindAspectService : SyncServiceBase, ISyncSoilKindAspectService
    {
        #region Méthodes publiques

        /// <summary>
        /// Méthode pour charger les données (typées).
        /// </summary>
        /// <param name="syncContext">Le contexte du synchroniseur.</param>
        /// <param name="addedEntities">Collections des entités ajoutées.</param>
        /// <param name="updatedEntities">Collections des entités modifiées.</param>
        /// <param name="deletedEntityIds">Identifiants des entités supprimées.</param>
        /// <param name="businessResult">Résultat d'opération.</param>
        /// <returns>Le contexte Synchro.</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            #region Contrôles des paramètres

            // A null context is rejected at once, because every later step reads or writes through
            // it.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            #endregion

            #region Initialisations

            // The outputs start as empty collections, so a caller still gets non-null results when
            // a load is skipped.
            addedEntities = new SoilKindAspectCollection();
            updatedEntities = new SoilKindAspectCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            #endregion

            #region Variables locales

            BusinessResult innerBusinessResult = null;
            SoilKindDalService soilKindDalService = new SoilKindDalService();
            // The same filter, built from the context's sync parameters, is passed to both loads
            // below.
            SoilKindAspectFilter filter = new SoilKindAspectFilter { FilterInfoLevels = FilterInfoLevels.SimpleFields, SyncFilter = syncContext.Parameters };

            #endregion

            #region Chargement des données

            // This must be set before the SyncAction assignments below, because they are made
            // through this static property rather than through the local syncContext.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Added data is loaded only when the context carries a LastAddedEntityId.
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                // Charger les nouveaux enregistrements :
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.LoadAddedData;

                innerBusinessResult = new BusinessResult();
                // Each load gets a fresh inner result, which is merged into businessResult so that
                // its violations accumulate there.
                addedEntities = soilKindDalService.LoadSoilKindAspect(filter, null, innerBusinessResult);
                businessResult.Merge(innerBusinessResult);
            }

            // Modified data is skipped if the added-data load left businessResult unsuccessful.
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                // Charger les enregistrements modifiés :
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.LoadModifiedData;

                innerBusinessResult = new BusinessResult();
                updatedEntities = soilKindDalService.LoadSoilKindAspect(filter, null, innerBusinessResult);
                businessResult.Merge(innerBusinessResult);
            }

            // Deletions are never loaded here: deletedEntityIds stays empty and the context's
            // deletion marker is cleared.
            syncContext.LastDeletedEntityId = null;

            #endregion

            return syncContext;
        }

        /// <summary>
        /// Méthode pour mettre à jour les données (typées).
        /// </summary>
        /// <param name="syncContext">Le contexte du synchroniseur.</param>
        /// <param name="addedEntities">Collections des entités ajoutées.</param>
        /// <param name="updatedEntities">Collections des entités modifiées.</param>
        /// <param name="deletedEntityIds">Identifiants des entités supprimées.</param>
        /// <param name="switchedEntityIds">Correspondance des identifiants substitués (non utilisée).</param>
        /// <param name="businessResult">Résultat d'opération.</param>
        /// <returns>Le résultat de la mise à jour en base de données.</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            #region Contrôles des paramètres

            // All four inputs are required; an empty sequence is accepted, but null is not.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            #endregion

            #region Variables locales

            UpdateDataResult updateDataResult = new UpdateDataResult();
            BusinessResult innerBusinessResult = null;
            SoilKindDalService soilKindDalService = new SoilKindDalService();
            // Cast throws if any element is not a SoilKindAspect. The moves below act on these
            // collections rather than on the sequences that were passed in.
            SoilKindAspectCollection soilKindAspectToAdd = new SoilKindAspectCollection(addedEntities.Cast<SoilKindAspect>().ToList());
            SoilKindAspectCollection soilKindAspectToUpdate = new SoilKindAspectCollection(updatedEntities.Cast<SoilKindAspect>().ToList());
            // A new SyncFilter with an empty IdsToLoad is used here instead of the context's
            // parameters.
            SoilKindAspectFilter soilKindAspectFilter = new SoilKindAspectFilter { FilterInfoLevels = FilterInfoLevels.SimpleFields, SyncFilter = new SyncFilter() { IdsToLoad = new List<Guid>() } };

            #endregion

            #region Initialisations

            businessResult = new BusinessResult();

            #endregion

            #region Mise à jour en base de données

            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // Marks the current service call as coming from the synchronizer before any database
            // write.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

            // Ajouter les enreigstrements :
            if ((!businessResult.HasViolations()) && soilKindAspectToAdd.IsNotNullOrEmpty())
            {
                innerBusinessResult = new BusinessResult();
                // Looks up which incoming SoilKindIds already have a row in PV.SoilKind_Aspect.
                // For example, if adds arrive for A, B and C and only A exists, A becomes an
                // update while B and C stay as adds.
                List<Guid> addedSoilKindAspectExistingIds = new CommonRuleService().GetExistingIds<Guid>(soilKindAspectToAdd.Select(item => item.SoilKindId).ToList(), "PV.SoilKind_Aspect", "SoilKindId", null, innerBusinessResult);
                businessResult.Merge(innerBusinessResult);

                // A null or empty result leaves both lists unchanged.
                if (!businessResult.HasViolations() && addedSoilKindAspectExistingIds != null && addedSoilKindAspectExistingIds.Any())
                {
                    // Copying must come before RemoveAll, or the matching items would be gone
                    // before they could reach the update list.
                    soilKindAspectToUpdate.AddRange(soilKindAspectToAdd.Where(item => addedSoilKindAspectExistingIds.Contains(item.SoilKindId)));
                    soilKindAspectToAdd.RemoveAll(item => addedSoilKindAspectExistingIds.Contains(item.SoilKindId));
                }
            }

            // Mettre à jour les enreigstrements :
            if ((!businessResult.HasViolations()) && soilKindAspectToUpdate.Any())
            {
                innerBusinessResult = new BusinessResult();
                // Errors from the update are merged, and any violation then blocks the add step
                // below.
                soilKindDalService.UpdateSoilKindAspects(soilKindAspectToUpdate, soilKindAspectFilter, innerBusinessResult);
                businessResult.Merge(innerBusinessResult);
            }

            // Ajouter les enreigstrements :
            if ((!businessResult.HasViolations()) && soilKindAspectToAdd.Any())
            {
                innerBusinessResult = new BusinessResult();
                soilKindDalService.AddSoilKindAspects(soilKindAspectToAdd, soilKindAspectFilter, innerBusinessResult);
                businessResult.Merge(innerBusinessResult);
            }

            #endregion

            // Outcomes are reported through businessResult; the returned UpdateDataResult is the
            // instance created at the start.
            return updateDataResult;
        }

        #endregion
    }
}
