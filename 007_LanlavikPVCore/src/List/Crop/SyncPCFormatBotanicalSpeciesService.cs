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
    /// Service de synchronisation des formats PC des sous-espèces botaniques
    /// </summary>
    public class SyncPCFormatBotanicalSpeciesService : SyncPCServiceBase, ISyncPCFormatBotanicalSpeciesService
    {
        /// <summary>
        /// Met à jour le format PC des sous-espèces botaniques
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
            // Cast throws InvalidCastException if any element is not a BotanicalSpecies.
            List<BotanicalSpecies> addedEntitiesCast = new List<BotanicalSpecies>(addedEntities.Cast<BotanicalSpecies>());
            List<BotanicalSpecies> updatedEntitiesCast = new List<BotanicalSpecies>(updatedEntities.Cast<BotanicalSpecies>());
            List<BotanicalSpecies> deletedEntitiesCast = new List<BotanicalSpecies>();
            // Deleted botanical species are identified by int keys. A Guid passed here fails the
            // cast.
            List<int> deletedEntityIdsCast = new List<int>(deletedEntityIds.Cast<int>());
            PCFormatFromEntityParameters options = new PCFormatFromEntityParameters();
            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();
            // A direct cast is used, so a context whose Parameters is not a DeviceSyncFilter
            // throws InvalidCastException.
            DeviceSyncFilter syncContextParameters = (DeviceSyncFilter)syncContext.Parameters;

            businessResult = new BusinessResult();

            // [EvolutionMobilité] Contexte de synchronisation pour le chargement de pcformat
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // [EvolutionMobilité 11-16-2020] La synchronisation est un contexte de service particulier ,on le force pour ne pas remonter le dernier appelant des traitements
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.RSM;

            // [EvolutionMobilité] Initialisation des paramètres de synchronisation
            options.DeviceSyncFilter = syncContextParameters;
            options.EntityKind = EntityKind.BasicEntity;
            options.PCFormatNode = PCFormatNode.ListCropSpeciesBotanical;
            options.SyncDirection = SyncMobilityDirection.FromPC;
            options.IsSyncStatusNeeded = true;
            

            // Ajout du format PC côté mobile pour les entités supprimées sur la tablette
            if (deletedEntityIdsCast.Any())
            {
                // Only the Id is known for deleted rows, so stub entities carrying just the key
                // are built.
                foreach (int id in deletedEntityIdsCast)
                {
                    deletedEntitiesCast.Add(new BotanicalSpecies() { Id = id });
                }
                // The same options object is reused, so SyncStatus must be set right before each
                // call.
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
            // The deleted count comes from the ids received, not from the processed records.
            syncResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedEntityIdsCast.Count;
            syncResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedEntitiesCast.Count;

            // [EvolutionMobilité 11-16-2020] Remise à la valeur par défaut
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Unknow;

            return syncResult;
        }
    }
}
