/*
 * Synchronizes equipment records between the PC-format store and mobile devices, in both
 * directions. LoadData reads equipment bound for a device through SyncPCFormatService, sorted into
 * added, updated and deleted sets, and for one-way syncs passes the updated set through
 * SyncBellatro360MergeService. UpdateData takes the three sets coming back from a device,
 * recomputes the motorized flag, and writes each set to the PC format with its own sync status, in
 * the order add, update, delete. Before each write it checks the accumulated business result and
 * returns null once that result has failed. Both methods set the static
 * SyncSqlQueryService.CurrentSyncContext before their other service calls.
 */
namespace Lanlavik.PV.Core.Equipment
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Equipment;
    using Lanlavik.PV.Common.Mobility;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Threshold;
    using Lanlavik.PV.Core.Mobility;
    using Lanlavik.PV.Core.Sync;
    using Lanlavik.PV.Sync;
    using Lanlavik.Progiciel.Data;

    /// <summary>
    /// Représente la classe SyncPCFormatEquipmentService
    /// </summary>
    public class SyncPCFormatEquipmentService : SyncPCServiceBase, ISyncPCFormatEquipmentService
    {
       /// <summary>
        /// Charge les données de synchronisation pour les équipements.
       /// </summary>
       /// <param name="syncContext">Contexte de synchronisation</param>
       /// <param name="addedEntities">Entités ajoutées. Résultat de la méthode</param>
       /// <param name="updatedEntities">Entités modifiées. Résultat de la méthode</param>
       /// <param name="deletedEntityIds">Entités supprimées. Résultat de la méthode</param>
       /// <param name="businessResult">Résultat d'éxécution.RésultatMétier</param>
       /// <returns>Contexte de synchronisation trié en entitées ajoutées/modifiées/supprimées</returns>
       public override Lanlavik.PV.Common.Sync.SyncContext LoadData(Lanlavik.PV.Common.Sync.SyncContext syncContext, out System.Collections.IEnumerable addedEntities, out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds, out Lanlavik.Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(syncContext.Parameters, "syncContext.Parameters");

            // The null check above only guards against null; a Parameters object that is not a
            // DeviceSyncFilter makes this cast throw.
            var deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;
            var syncMobilityService = new SyncPCFormatService();

            // The out parameters must be assigned on every path; the call below overwrites all
            // three anyway.
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new BusinessResult();
            // va servir pour le filtrage pour les requêtes sql.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            IEnumerable sourceItems;
            // Reads the xBaseMaterielPoste node in the PC-to-device direction, keyed by equipment
            // Id. The result is merged rather than tested, so a failure here is recorded in
            // businessResult but the method goes on.
            businessResult.Merge(syncMobilityService.GetEntitiesFromPCFormat<Equipment, System.Guid>(EntityKind.Equipment,
                                                                             deviceSyncFilter,
                                                                             PCFormatNode.xBaseMaterielPoste,
                                                                             ThresholdConcept.EquipmentSyncPCFormat,
                                                                             i => i.Id,
                                                                             SyncMobilityDirection.PCToDevice,
                                                                             PCFormatEquipmentProperty.Max,
                                                                             out sourceItems,
                                                                             out addedEntities,
                                                                             out updatedEntities,
                                                                             out deletedEntityIds));


            // Only one-way syncs get the merge step. The as cast yields null when updatedEntities
            // is not a List<Equipment>, and that null is what MergeEquipment receives.
            if (deviceSyncFilter.DeviceSyncKind == DeviceSyncKind.OneWay)
            {
                BusinessResult<List<Equipment>> updateResult = SyncBellatro360MergeService.MergeEquipment(updatedEntities as List<Equipment>);
                businessResult.Merge(updateResult);
                // This tests the combined result, so a failure from the load above also keeps the
                // unmerged updated set.
                if (businessResult.IsSuccess)
                {
                    updatedEntities = updateResult.Value;
                }
            }

            // Returns the same context instance it received; the sorted sets travel back through
            // the out parameters.
            return syncContext;
        }


        /// <summary>
        /// Mettre à jour les données matériels Dans la base de données
        /// </summary>
        /// <param name="syncContext">Le context de synchronisation</param>
        /// <param name="addedEntities">les entités ajoutées </param>
        /// <param name="updatedEntities">les entités modifiées </param>
        /// <param name="deletedEntityIds">Ids des entités supprimées </param>
        /// <param name="switchedEntityIds">les entités switchées</param>
        /// <param name="businessResult">résultat de mise à jour</param>
        /// <returns>résultat de mise à jour, null si erreur</returns>
        public override UpdateDataResult UpdateData(Lanlavik.PV.Common.Sync.SyncContext syncContext, System.Collections.IEnumerable addedEntities, System.Collections.IEnumerable updatedEntities, System.Collections.IEnumerable deletedEntityIds, System.Collections.Generic.Dictionary<object, object> switchedEntityIds, out Lanlavik.Data.BusinessResult businessResult)
        {
            // Unlike LoadData, syncContext.Parameters is not checked for null here, so a null
            // Parameters reaches the writes as a null filter.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
            ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
            ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

            var deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;

            // Cast is lazy, but building the collection enumerates it, so an element that is not
            // an Equipment throws here.
            var addedEquipmentInList = new EquipmentCollection(addedEntities.Cast<Equipment>());
            var updatedEquipmentInList = new EquipmentCollection(updatedEntities.Cast<Equipment>());
            var deletedEquipmentInList = new EquipmentCollection();
            // Deletions arrive as bare Guid ids, not as entities.
            var deletedEquipmentIdInList = new List<System.Guid>(deletedEntityIds.Cast<System.Guid>());
            var syncMobilityParameters = new PCFormatFromEntityParameters();
            var ruleEquipment = new EquipmentRule();
            var result = new UpdateDataResult();
            var syncMobilityService = new SyncPCFormatService();

            businessResult = new BusinessResult();

            // Valeur pour le filtre sql.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Marks the service context as a device sync for the writes below; it is set back to
            // Default near the end of the method.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.DeviceSync;

            // Calcul isMotorized
            addedEquipmentInList = ruleEquipment.CalcIsMotorized(addedEquipmentInList);
            // CalcIsMotorized returns a collection that replaces the local one, so the later
            // writes and counts use the returned collections.
            updatedEquipmentInList = ruleEquipment.CalcIsMotorized(updatedEquipmentInList);

            // on renseigne les paramètres de la méthode AddPCFormatFromEntities
            syncMobilityParameters.DeviceSyncFilter = deviceSyncFilter;
            syncMobilityParameters.EntityKind = EntityKind.Equipment;
            syncMobilityParameters.PCFormatNode = PCFormatNode.xBaseMaterielPoste;
            syncMobilityParameters.SyncDirection = SyncMobilityDirection.DeviceToPC;
            // The same parameter object is reused for all three writes; only SyncStatus changes
            // between them.
            syncMobilityParameters.IsSyncStatusNeeded = true;

            // Ajout
            if (businessResult.IsSuccess)
            {
                if (addedEquipmentInList.Any())
                {
                    syncMobilityParameters.SyncStatus = SyncStatus.New;
                    businessResult.Merge(syncMobilityService.AddPCFormatFromEntities(syncMobilityParameters, addedEquipmentInList));
                }
            }
            else
            {
                // A null return means failure; the caller reads the details from businessResult.
                return null;
            }

            // Mise à jour
            if (businessResult.IsSuccess)
            {
                if (updatedEquipmentInList.Any())
                {
                    syncMobilityParameters.SyncStatus = SyncStatus.Updated;
                    businessResult.Merge(syncMobilityService.AddPCFormatFromEntities(syncMobilityParameters, updatedEquipmentInList));
                }
            }
            else
            {
                // Reached when the add write failed, so no updates are written.
                return null;
            }

            // Suppression
            if (businessResult.IsSuccess)
            {
                if (deletedEquipmentIdInList.Any())
                {
                    foreach (var deletedId in deletedEquipmentIdInList)
                    {
                        // AddPCFormatFromEntities takes entities, so each id becomes a stub
                        // Equipment with only Id set; three deleted ids give three stubs written
                        // with status Deleted.
                        deletedEquipmentInList.Add(new Equipment() { Id = deletedId });
                    }

                    syncMobilityParameters.SyncStatus = SyncStatus.Deleted;
                    businessResult.Merge(syncMobilityService.AddPCFormatFromEntities(syncMobilityParameters, deletedEquipmentInList));
                }
            }
            else
            {
                // Reached when the update write failed, so no deletions are written.
                return null;
            }

            // The counts are the sizes of the input sets, not of rows written. The deletion
            // write's result is not tested before this point, so with 2 added, 0 updated and 1
            // deleted the counts are 2, 0 and 1 whatever that write reported; its outcome is
            // visible only through businessResult.
            result.SynchronizedElementsInfos = new SynchronizedElementsInfos()
                                               {
                                                   AddedEntitiesCount = addedEquipmentInList.Count,
                                                   UpdatedEntitiesCount = updatedEquipmentInList.Count,
                                                   DeletedEntitiesCount = deletedEquipmentIdInList.Count
                                               };

            // Restores the default caller kind so that later calls on the same service context are
            // no longer treated as device sync.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Default;

            return result;
        }
    }
}
