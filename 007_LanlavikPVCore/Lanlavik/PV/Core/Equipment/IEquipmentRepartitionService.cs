/*
 * Declares loading repartitions grouped by Guid for a list of equipments, and merging repartitions
 * for a set of farm group ids.
 */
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
    /// Contrat du service EquipmentRepartitionService
    /// </summary>
    public interface IEquipmentRepartitionService
    {
        /// <summary>
        /// Returns its dictionary directly, with no BusinessResult.
        /// </summary>
        Dictionary<Guid, List<EquipmentRepartition>> Load(List<PV.Common.Equipment.Equipment> entities);

        BusinessResult MergeFarmgroupRepartitions(HashSet<Guid> farmgroupIds);
    }
}
