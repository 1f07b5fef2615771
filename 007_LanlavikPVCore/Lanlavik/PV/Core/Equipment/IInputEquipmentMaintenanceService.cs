/*
 * Declares equipment maintenance add, update, delete and filtered load, plus a cost computation.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Contrat du service InputEquipmentMaintenanceService
    /// </summary>
    public interface IInputEquipmentMaintenanceService
    {
        BusinessResult Add(IEnumerable<EquipmentMaintenance> equipmentMaintenances);

        BusinessResult Delete(IList<Guid> ids);

        BusinessResult<List<EquipmentMaintenance>> Load(EquipmentMaintenanceFilter filter);

        /// <summary>
        /// Takes maintenance ids together with user maintenances and repartitions, and returns
        /// pairs of a Guid and a decimal cost.
        /// </summary>
        BusinessResult<List<Tuple<Guid, decimal>>> ComputeMaintenanceCost(List<Guid> maintenancesIds, List<EquipmentMaintenance> userMaintenances, List<EquipmentRepartition> userRepartitions);

        BusinessResult Update(IEnumerable<EquipmentMaintenance> equipmentMaintenances);
    }
}
