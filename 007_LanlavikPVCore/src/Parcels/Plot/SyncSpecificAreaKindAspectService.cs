/*
 * Carries specific-area-kind aspects through synchronization, sharing state through
 * SyncSqlQueryService's current context. For downloads, LoadData sets that context and runs the
 * aspect load once with SyncAction Add, then once with SyncAction Update if the first run
 * succeeded. Each run is guarded by the matching last-entity marker, and no deletions are sent.
 * For uploads, UpdateData reclassifies client-added aspects whose kind already exists in
 * PV.SpecificAreaKind_Aspect as updates. It then applies updates and then inserts.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Service de synchronisation pour les aspects des types de zones spécifiques
    /// </summary>
    public class SyncSpecificAreaKindAspectService : SyncServiceBase, ISyncSpecificAreaKindAspectService
    {

        #region ISyncService Membres

        /// <summary>
        /// Récupérer les données à synchroniser sur le serveur
        /// </summary>
        /// <param name="syncContext">Infos pour la synchro (sur-ensemble des données de synchronisation)</param>
        /// <param name="addedEntities">Enity ajoutées depuis la dernière synchro</param>
        /// <param name="updatedEntities">Entity modifiées depuis la dernière synchro</param>
        /// <param name="deletedEntityIds">Entity supprimées depuis la dernière synchro</param>
        /// <param name="businessResult">Retour avec un ensemble de flag</param>
        /// <returns>Le syncContext mis à jor</returns>
        public override SyncContext LoadData(
            SyncContext syncContext,
            out IEnumerable addedEntities,
            out IEnumerable updatedEntities,
            out IEnumerable deletedEntityIds,
            out Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // Empty collections are the default outputs, returned unchanged when a marker is null.
            addedEntities = new SpecificAreaKindAspectCollection();
            updatedEntities = new SpecificAreaKindAspectCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            BusinessResult<SpecificAreaKindAspectCollection> loadingAddedBusinessResult;
            // Both loads share this filter, built from the client's sync parameters with children
            // included. The SyncAction on the shared context is the only thing that changes
            // between the two calls.
            FilterBase commonFilter = new FilterBase
            {
                FilterInfoLevels = FilterInfoLevels.IncludeChildren,
                SyncFilter = syncContext.Parameters
            };

            // Set before the marker checks, because the checks and the SyncAction assignments
            // below read and write the context through this property.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            #region Nouvelles entités

            // Without a LastAddedEntityId no added rows are fetched.
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
                loadingAddedBusinessResult = SpecificAreaKindAspectDalService.LoadSpecificAreaKindAspect(commonFilter);
                addedEntities = loadingAddedBusinessResult.Value;
                businessResult.Merge(loadingAddedBusinessResult);
            }

            #endregion

            #region Entités modifiées

            // IsSuccess gates this second load, so a failed added load also leaves updatedEntities
            // empty.
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                BusinessResult<SpecificAreaKindAspectCollection> loadingUpdatedBusinessResult;
                loadingUpdatedBusinessResult = SpecificAreaKindAspectDalService.LoadSpecificAreaKindAspect(commonFilter);
                updatedEntities = loadingUpdatedBusinessResult.Value;
                businessResult.Merge(loadingUpdatedBusinessResult);
            }

            #endregion

            // This service never reports deletions; the delete marker on the returned context is
            // reset to null.
            syncContext.LastDeletedEntityId = null;
            return syncContext;

        }

        /// <summary>
        /// Mettre à jour les données venant du client sur le serveur
        /// </summary>
        /// <param name="syncContext">Infos pour la synchro</param>
        /// <param name="addedEntities">Enity ajoutées depuis la dernière synchro</param>
        /// <param name="updatedEntities">Entity modifiées depuis la dernière synchro</param>
        /// <param name="deletedEntityIds">Entity supprimées depuis la dernière synchro</param>
        /// <param name="switchedEntityIds"></param>
        /// <param name="businessResult">Retour de l'opération</param>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<Object, Object> switchedEntityIds, out Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult updateResult = new UpdateDataResult();
            businessResult = new BusinessResult();

            BusinessResult updateBusinessResult;

            // Each incoming element must be a SpecificAreaKindAspect, or Cast throws
            // InvalidCastException while building the list. The copies are mutable, so the check
            // below can move aspects between them.
            SpecificAreaKindAspectCollection addedAspects = new SpecificAreaKindAspectCollection(addedEntities.Cast<SpecificAreaKindAspect>().ToList());
            SpecificAreaKindAspectCollection updatedAspects = new SpecificAreaKindAspectCollection(updatedEntities.Cast<SpecificAreaKindAspect>().ToList());
            // The write filter gets a new SyncFilter with an empty IdsToLoad list instead of the
            // context parameters.
            FilterBase commonFilter = new FilterBase
            {
                FilterInfoLevels = FilterInfoLevels.IncludeChildren,
                SyncFilter = new SyncFilter()
                {
                    IdsToLoad = new List<Guid>()
                }
            };

            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Flags the current service context as a synchronization caller before any DAL write.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchro;

            #region Vérification d'existence

            if (!businessResult.HasViolations() && addedAspects.IsNotNullOrEmpty())
            {
                updateBusinessResult = new BusinessResult();
                // Looks up which SpecificAreaKind values, cast to int, already exist in the
                // SpecificAreaKindId column of PV.SpecificAreaKind_Aspect. Errors go into
                // updateBusinessResult, which is merged just after.
                List<int> addedAspectExisting = new CommonRuleService().GetExistingIds<int>(
                addedAspects.Select(item => (int)item.SpecificAreaKind).ToList(),
                    "PV.SpecificAreaKind_Aspect", "SpecificAreaKindId", null, updateBusinessResult);

                businessResult.Merge(updateBusinessResult);
                // Nothing is reclassified when the lookup returns null or nothing, or when a
                // violation was merged.
                if (!businessResult.HasViolations() && addedAspectExisting != null && addedAspectExisting.Any())
                {
                    // Example: client adds kinds 2 and 7 while kind 7 is already stored. Kind 7
                    // joins the updates here and leaves the adds on the next line, so the insert
                    // only sees kind 2. Reversing these two lines would drop kind 7 entirely.
                    updatedAspects.AddRange(addedAspects.Where(item => addedAspectExisting.Contains((int)item.SpecificAreaKind)));
                    addedAspects.RemoveAll(item => addedAspectExisting.Contains((int)item.SpecificAreaKind));
                }

            }
            #endregion

            // Updates are applied first; an update violation prevents the inserts below.
            if (!businessResult.HasViolations() && updatedAspects.Any())
            {
                updateBusinessResult = SpecificAreaKindAspectDalService.UpdateSpecificAreaKindAspects(
                    updatedAspects, commonFilter);
                businessResult.Merge(updateBusinessResult);
            }

            // Only aspects whose kind had no stored row reach the insert.
            if (!businessResult.HasViolations() && addedAspects.Any())
            {
                updateBusinessResult = SpecificAreaKindAspectDalService.AddSpecificAreaKindAspects(
                    addedAspects,
                    commonFilter);
                businessResult.Merge(updateBusinessResult);
            }

            // Nothing fills this result; success or failure travels through businessResult.
            return updateResult;
        }

        #endregion

    }
}
