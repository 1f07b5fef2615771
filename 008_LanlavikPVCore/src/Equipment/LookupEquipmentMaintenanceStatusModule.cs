using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Module UI du LookupEquipmentMaintenanceStatus
    /// </summary>
    public class LookupEquipmentMaintenanceStatusModule : Lanlavik.Windows.Lookups.UICustomLookupModule
        <LookupEquipmentMaintenanceStatusModule, LookupEquipmentMaintenanceStatus, int, LookupEquipmentMaintenanceStatusFilter>
    {
        /// <summary>
        /// Gets entities.
        /// </summary>
        /// <returns>IEnumerable&lt;LookupEquipmentMaintenanceStatus&gt;.</returns>
        protected override IEnumerable<LookupEquipmentMaintenanceStatus> LoadEntities()
        {
            // Success is judged with IsSuccess here, while the equipment lookup uses
            // HasViolations, so the two lookups may react differently to the same result.
            BusinessResult businessResult = null;
            // Params.Entity is the filter passed to the provider; the provider is shared at
            // application scope, so each lookup using it sees the same instance.
            var result = InstanceFor<LookupEquipmentMaintenanceStatusDataProvider>(LookupEquipmentMaintenanceStatusDataProvider.ContextDescription).GetEntities(Params.Entity, out businessResult);
            if (!businessResult.IsSuccess)
            {
                // Turns a failed load into an exception, so the lookup never shows a partial list.
                ThrowBusinessResult(businessResult);
            }
            return result;
        }

        /// <summary>
        /// Convertit la vue LookupEquipmentMaintenanceStatus en texte pour affichage dans une cellule de grille par exemple
        /// </summary>
        /// <param name="view">LookupEquipmentMaintenanceStatus à convertir</param>
        /// <returns>Texte descriptif de la vue LookupEquipmentMaintenanceStatus</returns>
        protected override string ViewToText(EntityViewBase<LookupEquipmentMaintenanceStatus> view)
        {
            // Shows the ResourceId value as it is stored, with no lookup of a translated text.
            return view.Entity.ResourceId;
        }

        /// <summary>
        /// Convertit une clé en une instance de l'entité LookupEquipmentMaintenanceStatus
        /// </summary>
        /// <param name="key">Clé de l'entité</param>
        /// <returns>Entité LookupEquipmentMaintenanceStatus</returns>
        protected override LookupEquipmentMaintenanceStatus KeyToEntity(int key)
        {
            // Goes through the same application-scoped provider as LoadEntities, so turning a key
            // into an entity stays consistent with the list.
            return InstanceFor<LookupEquipmentMaintenanceStatusDataProvider>(LookupEquipmentMaintenanceStatusDataProvider.ContextDescription).GetEntity(key);
        }
    }
}
