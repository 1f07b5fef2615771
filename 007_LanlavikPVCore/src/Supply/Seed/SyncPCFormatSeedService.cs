using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Supply.Seed
{
    /// <summary>
    /// Service de synchronisation d'une semence.
	/// <para></para>
	/// <para>
	/// Classe associée : <see cref="ISyncPCFormatSeedService"/>
	/// </para>
	/// <para></para>
    /// </summary>	
    public class SyncPCFormatSeedService : SyncServiceBase, ISyncPCFormatSeedService
    {
        /// <summary>
        /// Charge les données
        /// </summary>
        /// <param name="syncContext">Contexte de la synchronisation.</param>
        /// <param name="addedEntities">
        /// Entités devant être ajoutées/remplacées.
        /// Entités ayant des éléments enfants par rapport à la polyculture
        /// </param>
        /// <param name="updatedEntities">
        /// Entités devant être modifiées.
        /// Entités ayant éventuellement été modifiées sur le device.
        /// </param>
        /// <param name="deletedEntityIds">Entités devant être suppriméesIdentifiants des entités à supprimer.</param>
        /// <param name="businessResult">Résultat métier</param>
        /// <returns>Paramètres de synchronisation</returns>
        public override SyncContext LoadData(SyncContext syncContext,
            out IEnumerable addedEntities,
            out IEnumerable updatedEntities,
            out IEnumerable deletedEntityIds,
            out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(syncContext.Parameters, "syncContext.Parameters");

            // Parameters must hold a DeviceSyncFilter; any other type makes this cast throw
            // InvalidCastException instead of failing the null check above.
            var syncParameter = (DeviceSyncFilter)syncContext.Parameters;

            // The SQL query service reads the context from this shared static property, so it has
            // to be set before any PC-format query in this method runs.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Filtrage selon le type pour lister seulement les fournitures reconnues comme semences
            var supplyKindDataValue = EnumHelperPV.GetEnumsForMasterDataValue<SupplyCategories, SupplyKinds>
                (SupplyCategories.Seed).Select(item => EnumHelper.GetDataValue(item)).ToList();

            // Only supplies whose category id is one of the seed supply kinds are kept; an empty
            // kind list would make this criterion match nothing.
            var criterias = new Dictionary<Enum, List<string>> {{PCFormatSupplyProperty.SupplyCategoryId, supplyKindDataValue}};

            // A seed and its supply share one Id: the comparator and both id selectors rely on
            // that to pair each HarvestSeeds row with its Supplies row.
            var entityParameters =
                new EntityFromPCFormatParameters<Lanlavik.PV.Common.Supply.Seed.Seed, Common.Supply.Supply, Guid>
                {
                    EntityKind = EntityKind.Seed,
                    DeviceSyncFilter = syncParameter,
                    ChildPCFormatNode = PCFormatNode.HarvestSeeds,
                    ParentPCFormatNode = PCFormatNode.Supplies,
                    ChildThresholdConcept = ThresholdConcept.Cropping,
                    ParentThresholdConcept = ThresholdConcept.Cropping,
                    ChildIdSelector = seed => seed.Id,
                    ParentIdSelector = supply => supply.Id,
                    Comparator = (seed, supply) => seed.Id == supply.Id,
                    SyncDirection = Common.Mobility.SyncMobilityDirection.MobilityToPc,
                    ChildIdAttributeName = PCFormatSeedProperty.SeedId,
                    ParentIdAttributeName = PCFormatSupplyProperty.Id,
                    Criterias = criterias
                };

            var syncPCFormatService = new SyncPCFormatService();
            // The first out value is discarded, and only the added, updated and deleted sets plus
            // the business result go back to the caller.
            businessResult = syncPCFormatService.GetEntitiesFromPCFormat(entityParameters, out _, out addedEntities,
                out updatedEntities, out deletedEntityIds);

            return syncContext;
        }

        /// <summary>
        /// Met à jour les données.
        /// </summary>
        /// <param name="syncContext">Contexte de la synchronisation.</param>
        /// <param name="addedEntities">
        /// Entités devant être ajoutées/remplacées à mettre à jour.
        /// Entités ayant des éléments enfants par rapport aux champs.
        /// </param>
        /// <param name="updatedEntities">
        /// Entités devant être modifiées à mettre à jour.
        /// Entités ayant éventuellement été modifiées sur le device.
        /// </param>
        /// <param name="deletedEntityIds">Entités devant être supprimées à mettre à jour.</param>
        /// <param name="switchedEntityIds">
        ///     Liste des identifiants des entités qui ont été remplacés par le processus de comparaison.
        ///     key: identifiant d'origine/value: nouvel identifiant
        /// </param>
        /// <param name="businessResult">Résultat métier</param>
        /// <returns>Résultat de la génération</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities,
            IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            var genericSyncResult = new UpdateDataResult();
            var addedEntitiesList = new List<Lanlavik.PV.Common.Supply.Seed.Seed>(addedEntities.Cast<Lanlavik.PV.Common.Supply.Seed.Seed>());
            var updatedEntitiesList = new List<Lanlavik.PV.Common.Supply.Seed.Seed>(updatedEntities.Cast<Lanlavik.PV.Common.Supply.Seed.Seed>());
            var entitiesToUpdateInSyncTable = new List<Lanlavik.PV.Common.Supply.Seed.Seed>();
            var supplyToAddInAddedEntitiesList = new List<Common.Supply.Supply>();
            var supplyToAddInUpdatedEntitiesList = new List<Common.Supply.Supply>();
            var supplyToAddInDeletedEntitiesList = new List<Common.Supply.Supply>();
            var deletedEntityIdsList = new List<Guid>(deletedEntityIds.Cast<Guid>());

            var entityParameters = new PCFormatFromEntityParameters();
            var syncParameter = (DeviceSyncFilter)syncContext.Parameters;

            businessResult = new BusinessResult();

            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // Marks the caller as Sync for code that reads the service context. It is reset to
            // Default only at the end, so an exception thrown in between leaves it set to Sync.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

            entityParameters.DeviceSyncFilter = syncParameter;
            entityParameters.EntityKind = EntityKind.Seed;
            entityParameters.SyncDirection = SyncMobilityDirection.PcToMobility;

            // Suppression
            if (deletedEntityIdsList.Any())
            {
                // A deleted id yields one seed stub and one supply stub with that same Id, so both
                // nodes are flagged for deletion.
                foreach (var guid in deletedEntityIdsList)
                {
                    entitiesToUpdateInSyncTable.Add(new Lanlavik.PV.Common.Supply.Seed.Seed() { Id = guid });
                    supplyToAddInDeletedEntitiesList.Add(new Common.Supply.Supply() { Id = guid });
                }
                // The same parameter object is reused for every status, so SyncStatus must be set
                // right before each call. Deletes run first, then adds, then updates.
                entityParameters.SyncStatus = SyncStatus.ToDelete;
                businessResult.Merge(InsertPCFormatFromSeeds(entityParameters, entitiesToUpdateInSyncTable, supplyToAddInDeletedEntitiesList));
            }

            // Ajout ou Remplacement
            if (addedEntitiesList.Any())
            {
                foreach (var seed in addedEntitiesList)
                {
                    // Each seed is added as a Supply, so the supply node receives the same
                    // instances as the seed node.
                    supplyToAddInAddedEntitiesList.Add(seed);
                }
                entityParameters.SyncStatus = SyncStatus.ToAdd;
                businessResult.Merge(InsertPCFormatFromSeeds(entityParameters, addedEntitiesList, supplyToAddInAddedEntitiesList));
            }

            // Edition ou modification
            if (updatedEntitiesList.Any())
            {
                foreach (var seed in updatedEntitiesList)
                {
                    supplyToAddInUpdatedEntitiesList.Add(seed);
                }
                entityParameters.SyncStatus = SyncStatus.ToUpdate;
                businessResult.Merge(InsertPCFormatFromSeeds(entityParameters, updatedEntitiesList, supplyToAddInUpdatedEntitiesList));
            }

            //Retour d'informations sur la synchro
            genericSyncResult.SynchronizedElementsInfos = new SynchronizedElementsInfos
            {
                AddedEntitiesCount = addedEntitiesList.Count(),
                DeletedEntitiesCount = deletedEntityIdsList.Count(),
                UpdatedEntitiesCount = updatedEntitiesList.Count()
            };

            // This reset restores the state set at the start and is reached only on a normal
            // return.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Default;
            return genericSyncResult;
        }

        #region Private Method

        /// <summary>
        /// Ajoute les enregistrements associés d'un parent
        /// </summary>
        /// <param name="pcFormatFromEntityParameters">Paramètres nécessaires</param>
        /// <param name="seeds">Collection des semence</param>
        /// <param name="supplies">La collection de fourniture</param>
        /// <param name="connect">Connexion</param>
        private static BusinessResult InsertPCFormatFromSeeds(PCFormatFromEntityParameters pcFormatFromEntityParameters, List<Lanlavik.PV.Common.Supply.Seed.Seed> seeds,
            List<Common.Supply.Supply> supplies, Connect connect = null)
	    {
	        // A static method with no connection passed, so connect stays null for both calls
	        // below.
	        var businessResult = new BusinessResult();
            var SyncPcFormatService = new SyncPCFormatService();

            if (seeds.Any())
            {
                // The seed node is written without a sync status and the supply node with one.
                // Because the same parameter object is changed between the two calls, the node and
                // flag must be set right before each call.
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.HarvestSeeds;
                pcFormatFromEntityParameters.IsSyncStatusNeeded = false;
                businessResult.Merge(SyncPcFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, seeds, connect));
            }

            if (supplies.Any())
            {
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.Supplies;
                pcFormatFromEntityParameters.IsSyncStatusNeeded = true;
                businessResult.Merge(SyncPcFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, supplies, connect));
            }

            return businessResult;
        }

        #endregion

    }

}
