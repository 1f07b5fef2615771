using Lanlavik.Data;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Service for loading and merging equipment repartitions across farms and harvest years; the
    /// static members share their caller's connection through a data access session.
    /// </summary>
    public class EquipmentRepartitionService : ServiceBase, IEquipmentRepartitionService
    {
        /// <summary>
        /// Charge les répartitions des équipements donnés.
        /// </summary>
        /// <param name="entities">Entites à charger.</param>
        /// <returns>Les répartitions des équipements donnés.</returns>
        public Dictionary<Guid, List<EquipmentRepartition>> Load(List<PV.Common.Equipment.Equipment> entities)
        {
            // Each call builds its own DAL and result, so no state is shared between calls on this
            // service.
            var dal = new EquipmentRepartitionDAL() { BR = new BusinessResult() };
            // Equipments with no stored repartition still get an entry built from default values
            // rather than being absent from the dictionary.
            return dal.LoadWithDefaultValuesIfNotExisting(entities);
        }

        /// <summary>
        /// Merge the repartitions for the given farmgroup list
        /// </summary>
        /// <param name="farmgroupIds"></param>
        /// <returns></returns>
        public BusinessResult MergeFarmgroupRepartitions(HashSet<Guid> farmgroupIds)
        {
            var dal = new EquipmentRepartitionDAL() { BR = new BusinessResult() };
            // Failures are recorded on dal.BR rather than thrown, so the caller must check the
            // returned result.
            dal.MergeFarmgroupRepartitions(farmgroupIds);
            return dal.BR;
        }

        /// <summary>
        /// Merge une liste équipements.
        /// </summary>
        /// <param name="repartitions">Liste des équipements à merger.</param>
        /// <param name="connect">Connexion.</param>
        /// <returns>Résultat avec les équipements mergés.</returns>
        public static BusinessResult Merge(IEnumerable<EquipmentRepartition> repartitions, ConnectBase connect)
        {
            var businessResult = new BusinessResult();
            using (var session = new Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(connect, businessResult))
            {
                // The DAL writes into the same businessResult the session watches, so a failure
                // recorded here also keeps the session from completing.
                new EquipmentRepartitionDAL() { BR = businessResult, Connect = session.Connection }.Merge(repartitions);
                if (!businessResult.IsSuccess)
                {
                    // Leaving before Complete() means the session is disposed without completing,
                    // so the merged repartitions are not kept.
                    return businessResult;
                }

                // MMI -1063 - Appel de la mise à jour des coûts d'entretien sur les équipements modifiés (X simulations si besoin)...
                // Récupération des IDs des équipements merges
                var equipmentIds = repartitions.Select(i => i.EquipmentId).Distinct();

                // Maintenance cost simulations run on the same connection after the merge, so they
                // see the new splits; a failing simulation also cancels the merge below.
                businessResult.Merge(EquipmentDalService.SimulateEquipmentUpdates(equipmentIds, session.Connection));
                if (businessResult.IsSuccess)
                {
                    // Complete() is reached only when both the merge and the simulations
                    // succeeded.
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Crée des répartitions à partir de récoltes.
        /// </summary>
        /// <param name="harvestYears">Récoltes.</param>
        /// <param name="connect">Connexion.</param>
        /// <returns>Résultat des créations.</returns>
        public static BusinessResult CreateFromHarvestYears(IEnumerable<HarvestYear> harvestYears, ConnectBase connect = null)
        {
            var businessResult = new BusinessResult();
            using (var session = new Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(connect, businessResult))
            {
                var dal = new EquipmentRepartitionDAL() { Connect = session.Connection, BR = businessResult };
                // The repartitions must be created before they can be reloaded by harvest year
                // below.
                dal.CreateFromHarvestYears(harvestYears);
                if (!businessResult.IsSuccess)
                {
                    return businessResult;
                }

                // MMI -1063 - Appel de la mise à jour des coûts d'entretien sur les équipements modifiés (X simulations si besoin)...             
                var repartitions = dal.LoadFromHarvestYearIds(harvestYears.Select(item => item.Id));
                // Reloading may add violations to businessResult, so it is checked again before
                // simulating.
                if (!businessResult.IsSuccess)
                {
                    return businessResult;
                }

                // Récupération des IDs des équipements merges
                businessResult.Merge(EquipmentDalService.SimulateEquipmentUpdates(repartitions.Select(item => item.EquipmentId).Distinct(), session.Connection));
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }
    }
}
