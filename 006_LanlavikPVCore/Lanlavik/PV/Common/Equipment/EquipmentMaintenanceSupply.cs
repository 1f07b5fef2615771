using System;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>A supply used by an equipment maintenance.</summary>
    public class EquipmentMaintenanceSupply
    {
        public Guid Id { get; set; }
    }
}
