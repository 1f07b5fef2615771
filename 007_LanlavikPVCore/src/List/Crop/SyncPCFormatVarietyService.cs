using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Common.Right;


namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Service de synchronisation des formats PC des variétés
    /// </summary>
    public class SyncPCFormatVarietyService : SyncPCServiceBase, ISyncPCFormatVarietyService
    {
        /// <summary>
        /// Met à jour le format PC des variétés
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation</param>
        /// <param name="addedEntities">Elements ajoutés sur la tablette pour répliquer sur le poste fixe</param>
        /// <param name="updatedEntities">Elements modifiés sur la tablette pour répliquer sur le poste fixe</param>
        /// <param name="deletedEntityIds">Clés des elements supprimés sur la tablette pour répliquer sur le poste fixe</param>
        /// <param name="switchedEntityIds">Référence des elements à remplacer dans le syncContext</param>
        /// <param name="businessResult">Avertissments liant à la synchronisation</param>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<Object, Object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
            ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
            ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

            UpdateDataResult syncResult = new UpdateDataResult();
            // Cast throws if any element is not a Variety.
            List<Variety> addedEntitiesCast = new List<Variety>(addedEntities.Cast<Variety>());
            List<Variety> updatedEntitiesCast = new List<Variety>(updatedEntities.Cast<Variety>());
            List<Variety> deletedEntitiesCast = new List<Variety>();
            // Varieties use Guid keys, unlike botanical species, which use int.
            List<Guid> deletedEntityIdsCast = new List<Guid>(deletedEntityIds.Cast<Guid>());
            PCFormatFromEntityParameters options = new PCFormatFromEntityParameters();
            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();
            // A direct cast is used, so any other Parameters type throws.
            DeviceSyncFilter syncContextParameters = (DeviceSyncFilter)syncContext.Parameters;

            businessResult = new BusinessResult();

            // [EvolutionMobilité] Contexte de synchronisation pour le chargement de pcformat
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // [EvolutionMobilité 11-16-2020] La synchronisation est un contexte de service particulier ,on le force pour ne pas remonter le dernier appelant des traitements
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.RSM;

            // [EvolutionMobilité] Initialisation des paramètres de synchronisation
            options.DeviceSyncFilter = syncContextParameters;
            options.EntityKind = EntityKind.BasicEntity;
            options.PCFormatNode = PCFormatNode.ListCropVariety;
            options.SyncDirection = SyncMobilityDirection.FromPC;
            options.IsSyncStatusNeeded = true;
            

            // Ajout du format PC côté mobile pour les entités supprimées sur la tablette
            if (deletedEntityIdsCast.Any())
            {
                foreach (Guid id in deletedEntityIdsCast)
                {
                    // For deleted rows only the key is available, so each stub entity carries just
                    // its Id.
                    deletedEntitiesCast.Add(new Variety() { Id = id });
                }
                // The options object is shared between calls, so the status is set for each batch.
                options.SyncStatus = SyncStatus.Deleted;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(options, deletedEntitiesCast));
            }

            // Ajout du format PC côté mobile pour les entités ajoutés sur la tablette
            if (addedEntitiesCast.Any())
            {
                options.SyncStatus = SyncStatus.Added;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(options, addedEntitiesCast));
            }

            // Ajout du format PC côté mobile pour les enregistrements modifiés sur la tablette
            if (updatedEntitiesCast.Any())
            {
                options.SyncStatus = SyncStatus.Updated;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(options, updatedEntitiesCast));
            }


            syncResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            syncResult.SynchronizedElementsInfos.AddedEntitiesCount = addedEntitiesCast.Count;
            // The deleted count reflects the ids received from the tablet.
            syncResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedEntityIdsCast.Count;
            syncResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedEntitiesCast.Count;

            // [EvolutionMobilité 11-16-2020] Remise à la valeur par défaut
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Unknow;

            return syncResult;
        }
    }
}
