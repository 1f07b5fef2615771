using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    /// <summary>
    /// The equipment maintenances loaded together.
    /// </summary>
    public class EquipmentMaintenances : List<EquipmentMaintenance>
    {
        /// <summary>Removes the maintenance of the id, if loaded.</summary>
        public void Remove(System.Guid id)
        {
            RemoveAll(item => item.Id == id);
        }
    }
}
