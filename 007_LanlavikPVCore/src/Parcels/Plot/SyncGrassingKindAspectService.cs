/*
 * Synchronizes GrassingKind_Aspect map representation records between a sync client and the
 * database. LoadData publishes the sync context on SyncSqlQueryService, then loads added and
 * updated records through GrassingKindAspectDalService, switching the context's SyncAction between
 * the two loads. UpdateData first finds which incoming added records already exist by
 * GrassingKindId and reclassifies them as updates. It then writes updates before adds and stops at
 * the first stage that records a violation. Deletions are neither reported by LoadData nor applied
 * by UpdateData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Services pour la synchronisation de la représentation cartographique GrassingKind_Aspect
    /// </summary>
    public class SyncGrassingKindAspectService
      : SyncServiceBase, ISyncGrassingKindAspectService
    {

        #region Méthodes IModuleSyncService
        /// <summary>
        /// Charge les données venant du serveur qui ont plus recentes que la date de last pull
        /// </summary>
        /// <param name="syncContext">Le context de synchronisation</param>
        /// <param name="addedEntities">Les entités ajoutées</param>
        /// <param name="updatedEntities">Les entités modifiées</param>
        /// <param name="deletedEntityIds">Les id d'entités supprimées</param>
        /// <param name="businessResult">Le résultat de la synchro</param>
        /// <returns>Le context de synchronisation</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Every out value starts as an empty collection or result. A skipped branch therefore
            // still hands the caller non-null, empty outputs.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            addedEntities = new GrassingKindAspectCollection();
            updatedEntities = new GrassingKindAspectCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            BusinessResult<GrassingKindAspectCollection> loadResult;
            var filter = new FilterBase()
            {
                FilterInfoLevels = FilterInfoLevels.GrassingKindAspect,
                SyncFilter = syncContext.Parameters
            };

            // The context is stored on SyncSqlQueryService rather than in the filter, and its
            // SyncAction is changed on that shared object before each Load. Both loads receive the
            // same filter, so that action is the only input that differs between them.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Added records are loaded only when the context carries a LastAddedEntityId.
            // Otherwise addedEntities stays an empty collection.
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.AddedLocal;
                loadResult = GrassingKindAspectDalService.Load(filter);
                addedEntities = loadResult.Value;
                businessResult.Merge(loadResult);
            }
            // The updated load is skipped when the added load yielded an unsuccessful result, so a
            // failed first load leaves updatedEntities empty.
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.UpdatedLocal;
                loadResult = GrassingKindAspectDalService.Load(filter);
                updatedEntities = loadResult.Value;
                businessResult.Merge(loadResult);
            }

            // LastDeletedEntityId is cleared to match the always-empty deletedEntityIds, and the
            // same context object the caller passed in is returned.
            syncContext.LastDeletedEntityId = null;
            return syncContext;
        }

        /// <summary>
        /// Ecrit les données dans la base de données
        /// </summary>
        /// <param name="syncContext">Le context de synchronisation</param>
        /// <param name="addedEntities">Les entités ajoutées</param>
        /// <param name="updatedEntities">Les entités modifiées</param>
        /// <param name="deletedEntityIds">Les id d'entités supprimées</param> 
        /// <param name="switchedEntityIds">Les ids d'entités switchés par le client</param>
        /// <param name="businessResult">Le résultat de la synchro</param>
        /// <returns>Le résultat de la synchro</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            var updateResult = new UpdateDataResult();
            businessResult = new BusinessResult();
            BusinessResult updateBusinessResult = null;
            // Cast throws InvalidCastException during ToList if any element is not a
            // GrassingKindAspect, before any database work starts.
            var addedCollection = new GrassingKindAspectCollection(addedEntities.Cast<GrassingKindAspect>().ToList());
            var updatedCollection = new GrassingKindAspectCollection(updatedEntities.Cast<GrassingKindAspect>().ToList());
            // The filter passed to Update and Add carries an empty IdsToLoad list.
            var filter = new FilterBase()
            {
                FilterInfoLevels = FilterInfoLevels.GrassingKindAspect,
                SyncFilter = new SyncFilter()
                {
                    IdsToLoad = new List<Guid>()
                }

            };

            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // CallerKind stays set to Synchronization on the current service context after this
            // method returns, because nothing here restores it.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;
            // The businessResult object was just created, so at this point the check depends only
            // on whether there are added records.
            if (!businessResult.HasViolations() && addedCollection.Any())
            {
                updateBusinessResult = new BusinessResult();
                // Vérification de l'existence du GrassingKind_Aspect en base avant de l'ajouter
                List<int> addedAspectExisting = new CommonRuleService().GetExistingIds<int>(addedCollection.Select(item => (int)item.GrassingKind).ToList(), "PV.GrassingKind_Aspect", "GrassingKindId", null, updateBusinessResult);
                businessResult.Merge(updateBusinessResult);
                // For example, take added records with GrassingKind values 3 and 5 where only 3
                // already has a row. The record for 3 moves to updatedCollection, and only 5 is
                // inserted. A null or empty result moves nothing.
                if (!businessResult.HasViolations() && addedAspectExisting != null && addedAspectExisting.Any())
                {
                    updatedCollection.AddRange(addedCollection.Where(item => addedAspectExisting.Contains((int)item.GrassingKind)));
                    addedCollection.RemoveAll(item => addedAspectExisting.Contains((int)item.GrassingKind));
                }
            }

            // Updates are written before adds. Each stage runs only while no violation has been
            // merged, so a failed update means the adds are not attempted.
            if (!businessResult.HasViolations() && updatedCollection.Any())
            {
                updateBusinessResult = GrassingKindAspectDalService.Update(updatedCollection, filter);
                businessResult.Merge(updateBusinessResult);
            }

            if (!businessResult.HasViolations() && addedCollection.Any())
            {
                updateBusinessResult = GrassingKindAspectDalService.Add(addedCollection, filter);
                businessResult.Merge(updateBusinessResult);
            }


            return updateResult;
        }
        #endregion
    }
}
