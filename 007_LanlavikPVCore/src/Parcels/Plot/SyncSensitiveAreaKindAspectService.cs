/*
 * Synchronizes sensitive-area aspects in both directions, using the context held by
 * SyncSqlQueryService as shared state. LoadData publishes the incoming context there, then asks
 * the aspect DAL service for added rows and, if that load succeeded, for updated rows, switching
 * the context's SyncAction before each call; deletions are never reported. UpdateData casts the
 * client lists to aspects and moves any added aspect whose area already has a row in
 * PV.SensitiveArea_Aspect into the update list. It then writes updates before inserts, skipping
 * each write once a violation has been merged.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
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
    /// Service de synchronisation pour les srface sensible
    /// </summary>
    public class SyncSensitiveAreaKindAspectService : SyncServiceBase, ISyncSensitiveAreaKindAspectService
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

            // Outputs start as empty collections, so a phase skipped for lack of its marker still
            // hands the caller an empty, non-null list.
            addedEntities = new SensitiveAreaKindAspectCollection();
            updatedEntities = new SensitiveAreaKindAspectCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            BusinessResult<SensitiveAreaKindAspectCollection> loadingAddedBusinessResult;
            // One filter serves both loads, carrying the client's sync parameters and asking for
            // children. The two loads differ only by the SyncAction set on the shared context.
            FilterBase commonFilter = new FilterBase
            {
                FilterInfoLevels = FilterInfoLevels.IncludeChildren,
                SyncFilter = syncContext.Parameters
            };

            // The context is published before any load, and the SyncAction values below are set
            // through this property.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            #region Nouvelles entités

            // A null LastAddedEntityId skips this load and leaves addedEntities empty.
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
                loadingAddedBusinessResult = SensitiveAreaAspectDalService.LoadSensitiveAreaAspect(commonFilter);
                addedEntities = loadingAddedBusinessResult.Value;
                businessResult.Merge(loadingAddedBusinessResult);
            }

            #endregion

            #region Entités modifiées

            // Updated rows are loaded only if the added load left the result successful and an
            // update marker exists.
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                BusinessResult<SensitiveAreaKindAspectCollection> loadingUpdatedBusinessResult;
                loadingUpdatedBusinessResult = SensitiveAreaAspectDalService.LoadSensitiveAreaAspect(commonFilter);
                updatedEntities = loadingUpdatedBusinessResult.Value;
                businessResult.Merge(loadingUpdatedBusinessResult);
            }

            #endregion

            // Deletions are not synchronized for these aspects: deletedEntityIds stays empty and
            // the delete marker is cleared on the returned context.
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

            // Cast throws InvalidCastException on any element that is not a
            // SensitiveAreaKindAspect. Separate collections let the existence check move items
            // from one list to the other.
            SensitiveAreaKindAspectCollection addedAspects = new SensitiveAreaKindAspectCollection(addedEntities.Cast<SensitiveAreaKindAspect>().ToList());
            SensitiveAreaKindAspectCollection updatedAspects = new SensitiveAreaKindAspectCollection(updatedEntities.Cast<SensitiveAreaKindAspect>().ToList());
            // Writes use an empty IdsToLoad list rather than the client's sync parameters.
            FilterBase commonFilter = new FilterBase
            {
                FilterInfoLevels = FilterInfoLevels.IncludeChildren,
                SyncFilter = new SyncFilter()
                {
                    IdsToLoad = new List<Guid>()
                }
            };

            SyncSqlQueryService.CurrentSyncContext = syncContext;

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchro;

            #region Vérification d'existence ou remplacement

            if (!businessResult.HasViolations() && addedAspects.IsNotNullOrEmpty())
            {
                updateBusinessResult = new BusinessResult();
                // Asks which incoming SensitiveArea values, cast to int, already appear in the
                // SensitiveAreaId column of PV.SensitiveArea_Aspect. Problems land in
                // updateBusinessResult and are merged next.
                List<int> addedAspectExisting = new CommonRuleService().GetExistingIds<int>(
                addedAspects.Select(item => (int)item.SensitiveArea).ToList(),
                    "PV.SensitiveArea_Aspect", "SensitiveAreaId", null, updateBusinessResult);

                businessResult.Merge(updateBusinessResult);
                // A violation, or a null or empty answer, leaves both lists as received.
                if (!businessResult.HasViolations() && addedAspectExisting != null && addedAspectExisting.Any())
                {
                    // Example: adds for areas 3 and 5 with 5 already stored. Area 5 is appended to
                    // the updates here and dropped from the adds next, so only area 3 is inserted.
                    // AddRange must come before RemoveAll, or the matches would be gone before
                    // being copied.
                    updatedAspects.AddRange(addedAspects.Where(item => addedAspectExisting.Contains((int)item.SensitiveArea)));
                    addedAspects.RemoveAll(item => addedAspectExisting.Contains((int)item.SensitiveArea));
                }

            }
            #endregion

            // Updates run before inserts.
            if (!businessResult.HasViolations() && updatedAspects.Any())
            {
                updateBusinessResult = SensitiveAreaAspectDalService.UpdateSensitiveAreaAspects(
                    updatedAspects, commonFilter);
                businessResult.Merge(updateBusinessResult);
            }

            if (!businessResult.HasViolations() && addedAspects.Any())
            {
                updateBusinessResult = SensitiveAreaAspectDalService.AddSensitiveAreaAspects(
                    addedAspects,
                    commonFilter);
                businessResult.Merge(updateBusinessResult);
            }

            // Returned as constructed; the outcome is reported only through businessResult.
            return updateResult;
        }

        #endregion

    }
}
