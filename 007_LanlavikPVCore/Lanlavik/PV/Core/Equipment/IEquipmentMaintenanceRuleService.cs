/*
 * Declares a single rule check over the farm labors of a set of equipment maintenances, with the
 * outcome in the returned BusinessResult.
 */
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Third;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Contrat du service EquipmentMaintenanceRuleService
    /// </summary>
    public interface IEquipmentMaintenanceRuleService
    {
        BusinessResult CheckFarmLabors(IEnumerable<EquipmentMaintenance> equipmentMaintenances);
    }
}
