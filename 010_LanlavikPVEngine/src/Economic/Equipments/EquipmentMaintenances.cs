using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    /// <summary>
    /// The equipment maintenances loaded together.
    /// </summary>
    public class EquipmentMaintenances : List<EquipmentMaintenance>
    {
    }
}
