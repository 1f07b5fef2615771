/*
 * Deletes equipment rows of a list module on top of the generic entity delete manager. All ids go
 * to the input-equipment service in one call, read-only rows are left out, and each deleted row is
 * hidden by setting IsVisible to 0. Base-class messages are read under the "Core.Equipment"
 * resource path.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Core.Equipment.InputEquipment;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Classe de gestion de la suppression d'équipement
    /// </summary>
    public class EquipmentDeleteManager : EntityDeleteManager<Common.Equipment.Equipment, EquipmentView, Guid>
    {
        #region Methods
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // The service's result, violations included, is returned unchanged through the out
            // parameter.
            businessResult = ServiceProviderHelper<IInputEquipmentService>.Instance.DeleteEquipments(ids);
        }

        /// <inheritdoc/>
        protected override string GetName(EquipmentView view)
        {
            return view.Name;
        }
        /// <inheritdoc/>
        protected override void UpdateEntityView(EquipmentView view)
        {
            if (view != null)
            {
                // The flag is written only when it is not already 0, yet the change is raised in
                // both cases so bound controls refresh.
                if (view.Entity.IsVisible != (short)0)
                {
                    view.Entity.IsVisible = (short)0;
                }

                EquipmentView.IsVisibleProperty.RaiseProperty(view);
            }
        }
        /// <inheritdoc/>
        protected override List<EquipmentView> FilterItemsToDelete(List<EquipmentView> deletedItems)
        {
            return deletedItems.FindAll(equipment => !equipment.IsReadOnly);
        }
        #endregion

        #region Builder
        public EquipmentDeleteManager(UIListModule<Common.Equipment.Equipment, EquipmentView> module)
                 : base(module)
        {
            DeleteMessagesPath = "Core.Equipment";
        }
        #endregion
    }
}
