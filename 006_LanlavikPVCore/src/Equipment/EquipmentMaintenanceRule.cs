using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Equipment Maintenance Rules
    /// </summary>
    public static class EquipmentMaintenanceRule
    {
        /// <summary>
        /// Gets or sets the business result populated by the checks.
        /// </summary>
        public static BusinessResult BusinessResult { get; set; }

        /// <summary>
        /// Check the Maintenance's requirements
        /// </summary>
        /// <param name="maintenances">Maintenances to check</param>
        public static void Check(IEnumerable<EquipmentMaintenance> maintenances)
        {
            CheckRequiredFields(maintenances);
        }

        /// <summary>
        /// Check maintenance required fields
        /// </summary>
        /// <param name="maintenances">Maintenances to check</param>
        public static void CheckRequiredFields(IEnumerable<EquipmentMaintenance> maintenances)
        {
            foreach (var maintenance in maintenances)
            {
                // An operation id that is null or Guid.Empty counts as missing.
                if (GuidHelper.IsNullOrEmpty(maintenance.OperationId))
                {
                    BusinessResult.AddError(() => maintenance.OperationId, BusinessErrorKindsPV.FieldRef.Required, "Core.Equipment.EquipmentMaintenance.OperationRequired");
                }

                // DateTime.MinValue is the default of an unset DateTime, so it is treated as no
                // starting date.
                if (maintenance.StartingDate == DateTime.MinValue)
                {
                    BusinessResult.AddError(() => maintenance.StartingDate, BusinessErrorKindsPV.FieldRef.Required, "Core.Equipment.EquipmentMaintenance.StartingDateRequired");
                }

                // A StatusId of 0 means no status. InitDefaultValues avoids this by setting Draft.
                if (maintenance.StatusId == 0)
                {
                    BusinessResult.AddError(() => maintenance.StatusId, BusinessErrorKindsPV.FieldRef.Required, "Core.Equipment.EquipmentMaintenance.StatusRequired");
                }
            }
        }

        /// <summary>
        /// Initializes the maintenance default values.
        /// </summary>
        /// <param name="newMaintenance">New maintenance.</param>
        /// <param name="equipmentId">The equipment id.</param>
        /// <param name="harvestYearId">The harvest year id.</param>
        /// <param name="startingDate">The starting date.</param>
        /// <returns></returns>
        public static BusinessResult InitDefaultValues(EquipmentMaintenance newMaintenance, Guid equipmentId, Guid harvestYearId, DateTime startingDate)
        {
            var br = new BusinessResult();
            newMaintenance.Id = Guid.NewGuid();
            newMaintenance.EquipmentId = equipmentId;
            // The Draft status is stored as the numeric string value of the enum member and parsed
            // to an int. A non-numeric string value throws FormatException.
            newMaintenance.StatusId = int.Parse(EnumHelperPV.StringValueOf(Status.Draft), System.Globalization.CultureInfo.CurrentCulture);
            newMaintenance.HarvestYearId = harvestYearId;
            newMaintenance.StartingDate = startingDate;
            // OrderDate is stamped in UTC at creation, independent of the caller-supplied
            // startingDate.
            newMaintenance.OrderDate = DateTime.UtcNow;
            // Empty collections and an empty supplier are created so later code can add to them
            // without null checks.
            newMaintenance.Supplies = new List<EquipmentMaintenanceSupply>();
            newMaintenance.FarmLabors = new List<EquipmentMaintenanceFarmLabor>();
            newMaintenance.Supplier = new EquipmentMaintenanceSupplier();
            // The returned result is always empty, and no check runs during initialization.
            return br;
        }
    }
}
