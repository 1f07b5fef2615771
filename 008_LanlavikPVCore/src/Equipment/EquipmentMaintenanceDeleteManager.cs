/*
 * Deletes equipment maintenance entries given as a read-only collection of views. Each entry is
 * named by its operation label and start date for the base class's messages, which come from the
 * "Core.Equipment.Maintenance" resource path.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Core.Equipment.InputEquipment;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Classe de gestion de la suppression des maintenance d'équipement
    /// </summary>
    internal class EquipmentMaintenanceDeleteManager : EntityDeleteManager<EquipmentMaintenance, EquipmentMaintenanceView, Guid>
    {
        public EquipmentMaintenanceDeleteManager(ReadOnlyCollection<EquipmentMaintenanceView> deletedItems) 
            : base(deletedItems)
        {
            this.DeleteMessagesPath = "Core.Equipment.Maintenance";
        }

        /// <inheritdoc/>
        protected override string GetName(EquipmentMaintenanceView view)
        {
            // The date uses the short date pattern of the current culture, so the displayed name
            // follows the user's regional settings.
            return ApplicationResources.Instance.GetString("Core.Equipment.EquipmentMaintenance.OperationAndDate",
                view.OperationLabel, string.Format(CultureInfo.CurrentCulture, "{0:d}", view.StartingDate));
        }
    }
}
