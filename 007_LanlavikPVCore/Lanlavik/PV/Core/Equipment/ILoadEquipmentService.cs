/*
 * Declares lookup loaders for equipment kinds and equipments, and a lookup of one equipment by id.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Contrat du service LoadEquipmentService
    /// </summary>
    public interface ILoadEquipmentService
    {
        LookupEquipmentKindCollection LoadEquipmentKinds(out BusinessResult businessResult);

        LookupEquipmentCollection LoadEquipments(LookupEquipmentFilter lookupEquipmentFilter, out BusinessResult businessResult);

        /// <summary>
        /// The caller supplies both a cache dictionary and a BusinessResult, and the result is
        /// passed in directly rather than as an out parameter.
        /// </summary>
        LookupEquipment GetEquipment(Guid equipmentId, Dictionary<Guid, LookupEquipment> cache, BusinessResult br);
    }
}
