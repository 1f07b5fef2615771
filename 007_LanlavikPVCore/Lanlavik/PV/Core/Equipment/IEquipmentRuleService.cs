/*
 * Declares equipment validation rules: a general check and a unicity check, both with a
 * warning-test flag, a usage check over ids, setting unicity against a collection, a linked-data
 * check, and a sync availability check. Each returns a BusinessResult, and some return typed ones.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Right;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Contrat du service EquipmentRuleService
    /// </summary>
    public interface IEquipmentRuleService
    {
        BusinessResult CheckEquipment(Lanlavik.PV.Common.Equipment.Equipment equipment, bool isWarningTestNeeded);

        BusinessResult CheckEquipmentUnicity(Lanlavik.PV.Common.Equipment.Equipment equipment, bool isWarningTestNeeded);

        /// <summary>
        /// Returns a Guid list inside the result rather than a plain flag.
        /// </summary>
        BusinessResult<List<Guid>> CheckEquipmentUsed(List<Guid> equipmentIds);

        /// <summary>
        /// Returns an Equipment in the result, with unicity set against the equipments collection
        /// passed in.
        /// </summary>
        BusinessResult<Lanlavik.PV.Common.Equipment.Equipment> SetEquipmentUnicity(Lanlavik.PV.Common.Equipment.Equipment equipment, EquipmentCollection equipments);

        BusinessResult CheckLinkedData(EquipmentCollection equipments);

        BusinessResult CheckAvailableEquipmentForSync();
    }
}
