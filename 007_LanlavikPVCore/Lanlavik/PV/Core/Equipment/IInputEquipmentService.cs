/*
 * Declares equipment entry: add with a warning-test flag, filtered load, update at given info
 * levels with a check flag, delete by ids, and repartition computation by filter. It also inherits
 * the generic loader and merger contracts, typed on Equipment with EquipmentFilter.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Contrat du service InputEquipmentService
    /// </summary>
    public interface IInputEquipmentService : ILoader<Lanlavik.PV.Common.Equipment.Equipment, EquipmentFilter>, IMerger<Lanlavik.PV.Common.Equipment.Equipment, EquipmentFilter>
    {
        BusinessResult AddEquipment(Lanlavik.PV.Common.Equipment.Equipment equipment, bool isWarningTestNeeded);

        BusinessResult<EquipmentCollection> LoadEquipments(EquipmentFilter equipmentFilter);

        BusinessResult UpdateEquipment(Lanlavik.PV.Common.Equipment.Equipment equipment, EquipmentInfoLevels infoLevels, bool withCheck);

        BusinessResult DeleteEquipments(List<Guid> equipmentIds);

        /// <summary>
        /// Returns only a status, with no data.
        /// </summary>
        BusinessResult ComputeRepartition(EquipmentRepartitionFilter filter);
    }
}
