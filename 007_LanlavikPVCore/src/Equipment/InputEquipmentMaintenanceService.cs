/*
 * Exposes the equipment-maintenance operations (add, update, delete, load, cost computation and a
 * static merge) as thin wrappers over EquipmentMaintenanceDAL. Each method creates one
 * BusinessResult, opens a DataAccessSession typed with SqlDataExceptionHandlerEquipmentMaintenance
 * and passes it a null connection. It gives the DAL that session's connection and the same result,
 * and calls Complete on the session only if the result still reports success. Add and Update first
 * run EquipmentMaintenanceRule and the farm-labor check, and return before any session is opened
 * if either reports a failure. The other methods do no validation here.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>Service Saisie de l'entretien des équipements.</summary>
    public class InputEquipmentMaintenanceService : ServiceBase, IInputEquipmentMaintenanceService
    {
        /// <summary>Fusion les entretiens des équipements.</summary>
        /// <param name="equipmentMaintenances">Entretiens des équipements.</param>
        /// <returns>Résultat.</returns>
        public static BusinessResult Merge(IEnumerable<EquipmentMaintenance> equipmentMaintenances)
        {
            // The same result object goes to both the session and the DAL, so a failure reported
            // by either one is seen by the IsSuccess test below.
            var businessResult = new BusinessResult();

            using (var session = new Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(null, businessResult))
            {
                var dalEquipmentMaintenance = new EquipmentMaintenanceDAL() { Connect = session.Connection, BR = businessResult };
                dalEquipmentMaintenance.Merge(equipmentMaintenances);
                // Complete is reached only when the merge left the result successful. On failure,
                // the using block disposes the session without calling it, and the failing result
                // is returned.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        #region IInputEquipmentMaintenanceService Membres

        /// <summary>Ajoute les entretiens à des équipements.</summary>
        /// <param name="equipmentMaintenances">Entretiens.</param>
        /// <returns>Résultat des ajouts.</returns>
        public BusinessResult Add(IEnumerable<EquipmentMaintenance> equipmentMaintenances)
        {
            var businessResult = new BusinessResult();

            // The rule class gets this call's result through a static property, so it is
            // reassigned on every call before Check runs. Any return value of Check is not used;
            // the later IsSuccess test reads businessResult.
            EquipmentMaintenanceRule.BusinessResult = businessResult;
            EquipmentMaintenanceRule.Check(equipmentMaintenances);
            // The farm-labor checks come from a separate rule service whose result is merged in,
            // so both sets of violations add up before the single success test.
            businessResult.Merge(new EquipmentMaintenanceRuleService().CheckFarmLabors(equipmentMaintenances));
            // A validation failure returns here, before any session or DAL is created, so
            // maintenances that fail the rules never reach the DAL.
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            using (var session = new Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(null, businessResult))
            {
                var dalEquipmentMaintenance = new EquipmentMaintenanceDAL() { Connect = session.Connection, BR = businessResult };
                dalEquipmentMaintenance.Add(equipmentMaintenances);
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>Supprime les entretiens avec les IDs donnés.</summary>
        /// <param name="ids">IDs.</param>
        /// <returns>Résultat des suppressions.</returns>
        public BusinessResult Delete(IList<Guid> ids)
        {
            var businessResult = new BusinessResult();

            using (var session = new Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(null, businessResult))
            {
                var dalEquipmentMaintenance = new EquipmentMaintenanceDAL() { Connect = session.Connection, BR = businessResult };
                // Delete takes only IDs and runs no rule check; the list is handed to the DAL
                // exactly as received, including when it is empty.
                dalEquipmentMaintenance.Delete(ids);
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>Charge les entretiens des équipements.</summary>
        /// <param name="filter">Filtre de chargement.</param>
        /// <returns>Entretiens des équipements.</returns>
        public BusinessResult<List<EquipmentMaintenance>> Load(EquipmentMaintenanceFilter filter)
        {
            var businessResult = new BusinessResult<List<EquipmentMaintenance>>();

            using (var session = new Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(null, businessResult))
            {
                var dalEquipmentMaintenance = new EquipmentMaintenanceDAL() { Connect = session.Connection, BR = businessResult };
                // Value gets whatever the DAL returns even when the load fails, so callers must
                // test IsSuccess before using it.
                businessResult.Value = dalEquipmentMaintenance.Load(filter);
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Passes the given maintenance IDs, together with the caller's maintenances and
        /// repartitions, to the DAL and returns its list of (Guid, decimal) pairs; no validation is
        /// applied to these inputs here.
        /// </summary>
        public BusinessResult<List<Tuple<Guid, decimal>>> ComputeMaintenanceCost(List<Guid> maintenancesIds, List<EquipmentMaintenance> userMaintenances, List<EquipmentRepartition> userRepartitions)
        {
            var businessResult = new BusinessResult<List<Tuple<Guid, decimal>>>();

            using (var session = new Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(null, businessResult))
            {
                var dalEquipmentMaintenance = new EquipmentMaintenanceDAL() { Connect = session.Connection, BR = businessResult };
                // Although this only computes values, it still runs inside a session and calls
                // Complete on success, like the write methods.
                businessResult.Value = dalEquipmentMaintenance.ComputeMaintenanceCost(maintenancesIds, userMaintenances, userRepartitions);
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>Met à jour les entretiens des équipements.</summary>
        /// <param name="equipmentMaintenances">Entretiens.</param>
        /// <returns>Résultat des mises à jour.</returns>
        public BusinessResult Update(IEnumerable<EquipmentMaintenance> equipmentMaintenances)
        {
            var businessResult = new BusinessResult();

            // Same validation order as Add: assign the static rule result, call Check, merge the
            // farm-labor check, then one success test.
            EquipmentMaintenanceRule.BusinessResult = businessResult;
            EquipmentMaintenanceRule.Check(equipmentMaintenances);
            businessResult.Merge(new EquipmentMaintenanceRuleService().CheckFarmLabors(equipmentMaintenances));
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            using (var session = new Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(null, businessResult))
            {
                var dalEquipmentMaintenance = new EquipmentMaintenanceDAL() { Connect = session.Connection, BR = businessResult };
                dalEquipmentMaintenance.Update(equipmentMaintenances);
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        #endregion IInputEquipmentMaintenanceService Membres
    }
}
