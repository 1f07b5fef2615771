using System;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    /// <summary>
    /// Farm labour spent on an equipment maintenance, with its duration.
    /// </summary>
    public class EquipmentMaintenanceFarmLabor
    {
        public Guid FarmLaborId { get; set; }
        public int? Duration { get; set; }
    }
}
