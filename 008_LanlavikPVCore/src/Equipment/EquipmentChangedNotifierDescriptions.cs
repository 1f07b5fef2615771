using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using System.Diagnostics.CodeAnalysis;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Définit les descriptions des notificateurs utilisés pour créer des équipements.
    /// </summary>
    public static class EquipmentChangedNotifierDescriptions
    {
        /// <summary>
        /// Description du notificateur de création/modification/suppression d'un équipement.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502")]
        public static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> EquipmentChangedNotifierDescription => _equipmentChangedNotifierDescription ??= new(ObjectScope.Global);
        /// <summary>
        /// Created lazily on first access. The description uses global scope, so every listener
        /// shares one notifier for equipment create, update and delete.
        /// </summary>
        private static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> _equipmentChangedNotifierDescription;       
    }
}
