using Lanlavik.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Définit les descriptions des notificateurs utilisés pour Initialiser le pied de page équipement.
    /// </summary>
    public static class EquipmentFooterNotifierDescriptions
    {

        /// <summary>
        /// Description du notificateur d'Initialiser le pied de page équipement.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502")]
        public static ObjectDescription<UINotifier<EquipmentFooterNotifierEventArgs>> EquipmentFooterNotifierDescription => _equipmentFooterNotifierDescription ??= new(ObjectScope.UI);
        /// <summary>
        /// Created lazily; unlike the change notifier, it uses UI scope.
        /// </summary>
        private static ObjectDescription<UINotifier<EquipmentFooterNotifierEventArgs>> _equipmentFooterNotifierDescription;


    }
}
