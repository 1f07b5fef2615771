using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.Data.MWC;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Service de synchronisation (PC) des <see cref="EquipmentMaintenance"/>.
    /// </summary>
    public sealed class SyncEquipmentMaintenanceService : SyncPCServiceBase<EquipmentMaintenance, List<EquipmentMaintenance>, EquipmentMaintenanceFilter>, ISyncEquipmentMaintenanceService
    {
        /// <summary>
        /// Supprime les entités spécifiées.
        /// </summary>
        /// <param name="deletedEntityIds">Les identifiants des entités à supprimer.</param>
        /// <param name="filter">Le filtre sur les entités.</param>
        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, EquipmentMaintenanceFilter filter)
        {
            BusinessResult br = new BusinessResult();
            // Errors from the data layer are collected in br through the BR property rather than
            // thrown, and the caller receives them in the returned result.
            new EquipmentMaintenanceDAL { BR = br }.Delete(deletedEntityIds);
            return br;
        }

        /// <summary>
        /// Ajoute les entités spécifiées.
        /// </summary>
        /// <param name="addedEntities">Les entités à ajouter.</param>
        /// <param name="filter">Le filtre sur les entités.</param>
        protected override BusinessResult AddEntities(List<EquipmentMaintenance> addedEntities, EquipmentMaintenanceFilter filter)
        {
            BusinessResult br = new BusinessResult();
            // As with Delete, any failure from Add is reported through br, not by an exception.
            new EquipmentMaintenanceDAL { BR = br }.Add(addedEntities);
            return br;
        }

        /// <summary>
        /// Met à jour les entités spécifiées.
        /// </summary>
        /// <param name="updatedEntities">Les entités à mettre à jour.</param>
        /// <param name="filter">Le filtre sur les entités.</param>
        protected override BusinessResult UpdateEntities(List<EquipmentMaintenance> updatedEntities, EquipmentMaintenanceFilter filter)
        {
            BusinessResult br = new BusinessResult();
            new EquipmentMaintenanceDAL { BR = br }.Update(updatedEntities);
            return br;
        }

        /// <summary>
        /// Charge les entités à partir du filtre spécifié.
        /// </summary>
        /// <param name="filter">Le filtre sur les entités.</param>
        protected override BusinessResult<List<EquipmentMaintenance>> LoadEntities(EquipmentMaintenanceFilter filter)
        {
            BusinessResult<List<EquipmentMaintenance>> br = new BusinessResult<List<EquipmentMaintenance>>();
            EquipmentMaintenanceDAL equipmentMaintenanceDAL = new EquipmentMaintenanceDAL();
            equipmentMaintenanceDAL.BR = br;
            // If Load fails, br holds the violations, and Value is still assigned whatever Load
            // returned.
            br.Value = equipmentMaintenanceDAL.Load(filter);
            return br;
        }

        /// <summary>
        /// Ajoute les jointures nécessaires à la requête de récupération des tables de suivi des changements (CTTables).
        /// </summary>
        /// <param name="syncContext">Le contexte de synchronisation des données (mode dégradé/monopassage).</param>
        /// <returns>La jointure nécessaire.</returns>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // Maintenance rows are joined to their equipment on both Id and DomainId. This lets
            // the change-tracking query filter them by the equipment's farm group in
            // AddFilterCTTable. A row whose equipment is missing in the same domain drops out of
            // the result.
            return "INNER JOIN PV.Equipment ON (PV.EquipmentMaintenance.EquipmentId = PV.Equipment.Id AND PV.EquipmentMaintenance.DomainId = PV.Equipment.DomainId)";
        }

        /// <summary>
        /// Ajoute les filtres de sélection nécessaires pour récupérer les données temporisées depuis les tables de suivi des changements (CTTables).
        /// </summary>
        /// <param name="syncContext">Le contexte de synchronisation des données (mode dégradé/monopassage).</param>
        /// <returns>Les filtres de sélection des données temporisées correspondant à chaque version de synchronisation.</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // The filter is built on PV.Equipment, the table joined in AddJoinCTTable, so the two
            // methods must keep naming the same table.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Equipment", false);
        }

        /// <inheritdoc />
        protected override BusinessResult<List<Guid>> CheckLinkedData(List<EquipmentMaintenance> entities)
        {
            // Value starts as an empty list, so the caller always gets a list of rejected ids,
            // even when no check fails.
            BusinessResult<List<Guid>> totalBusinessResult = new BusinessResult<List<Guid>> { Value = new List<Guid>() };

            // The rule service fills messages only; the ids of the rejected entities are taken
            // from those messages below.
            totalBusinessResult.Merge(new SyncEquipmentMaintenanceRuleService().CheckLinkedData(entities));

            // Entités CM erronées
            if (totalBusinessResult.HasViolations())
            {
                // Only violations of the DescriptionDataDeleted kind are taken, matched through
                // their "Id" key. These are the entities left out of the load.
                foreach (Guid entityId in new CommonRule().GetViolatedEntityIds(totalBusinessResult, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
                {
                    // An entity with several deleted references carries several violations, so its
                    // id is added only once.
                    if (!totalBusinessResult.Value.Contains(entityId))
                    {
                        totalBusinessResult.Value.Add(entityId);
                    }
                }
            }

            return totalBusinessResult;
        }
    }
} // namespace
