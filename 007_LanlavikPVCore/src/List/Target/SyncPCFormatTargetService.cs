/*
 * Turns targets received from a mobile sync into PC-format records. UpdateData checks its inputs,
 * casts the added and updated entities to Target and the deleted ids to Guid, and passes each
 * non-empty group to SyncPCFormatService.AddPCFormatFromEntities using one shared parameter
 * object. That object is filled once with the device filter, the TargetProductGroup kind and node,
 * and the mobile-to-PC direction. Only its SyncStatus changes between calls, so the deleted, added
 * and updated groups are sent in that order. Business results from each call are merged into the
 * out result, while the returned counts come straight from the input sizes.
 */
namespace Lanlavik.PV.Core.List.Target
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Target;
    using Lanlavik.PV.Common.Mobility;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Core.Mobility;
    using Lanlavik.PV.Sync;
    using Lanlavik.ServiceModel;

    /// <summary>
    /// Gestion des résultats de synchronisation au format PC pour les cibles agronomiques.
    /// </summary>
    public class SyncPCFormatTargetService : SyncServiceBase, ISyncPCFormatTargetService
    {
        #region Method

        /// <summary>
        /// Méthode de synchronisation des données aux normes PC.
        /// </summary>
        /// <param name="syncContext">paramètre de synchronisation</param>
        /// <param name="addedEntities">elemnets ajoutés</param>
        /// <param name="updatedEntities">elemnts modifiés</param>
        /// <param name="deletedEntityIds">elemnts deleted</param>
        /// <param name="switchedEntityIds">objets échangés lors de la synchro</param>
        /// <param name="businessResult">résultat métier</param>
        /// <returns>Résultat de la synchronisation</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // The context and these three collections must be non-null. An empty collection is
            // accepted and simply skips its branch below.
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
            ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
            ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

            UpdateDataResult result = new UpdateDataResult();
            // Casting fails if an element is not a Target (or not a Guid for the deleted ids).
            // Copying into lists lets Any and Count be read below without enumerating the inputs
            // again.
            List<Target> addedTargets = new List<Target>(addedEntities.Cast<Target>());
            List<Target> updatedTargets = new List<Target>(updatedEntities.Cast<Target>());
            List<Target> deletedTargetIds = new List<Target>();
            List<Guid> deletedIds = new List<Guid>(deletedEntityIds.Cast<Guid>());

            PCFormatFromEntityParameters pcFormatFromEntitiesParameters = new PCFormatFromEntityParameters();
            // The direct cast requires the context parameters to be a DeviceSyncFilter; any other
            // type throws InvalidCastException.
            DeviceSyncFilter syncParameters = (DeviceSyncFilter)syncContext.Parameters;

            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();
            businessResult = new BusinessResult();
            // Both assignments are ambient state read by the services called below. CallerKind is
            // set back to None just before returning.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.RemoteSync;
            pcFormatFromEntitiesParameters.DeviceSyncFilter = syncParameters;
            pcFormatFromEntitiesParameters.EntityKind = EntityKind.TargetProductGroup;
            pcFormatFromEntitiesParameters.PCFormatNode = PCFormatNode.TargetProductGroup;
            pcFormatFromEntitiesParameters.SyncDirection = SyncMobilityDirection.MobileToPC;
            pcFormatFromEntitiesParameters.IsSyncStatusNeeded = true;

            if (deletedIds.Any())
            {
                foreach (Guid deletedId in deletedIds)
                {
                    // Deleted rows only carry their id, so each one is wrapped in an otherwise
                    // empty Target to fit the entity-based call.
                    deletedTargetIds.Add(new Target() { Id = deletedId });
                }

                // The same parameter object is reused for every call, so SyncStatus must be set
                // before each call; it is the only field that differs between them.
                pcFormatFromEntitiesParameters.SyncStatus = SyncStatus.Deleted;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntitiesParameters, deletedTargetIds));
            }

            if (addedTargets.Any())
            {
                pcFormatFromEntitiesParameters.SyncStatus = SyncStatus.Added;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntitiesParameters, addedTargets));
            }

            if (updatedTargets.Any())
            {
                pcFormatFromEntitiesParameters.SyncStatus = SyncStatus.Updated;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntitiesParameters, updatedTargets));
            }

            result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            result.SynchronizedElementsInfos.AddedEntitiesCount = addedTargets.Count;
            // Counts reflect input sizes: for example, 3 added, 0 updated and 2 deleted ids give
            // 3/0/2 even if the PC-format calls reported violations.
            result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedIds.Count;
            result.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedTargets.Count;

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.None;
            return result;
        }

        #endregion
    }
}
