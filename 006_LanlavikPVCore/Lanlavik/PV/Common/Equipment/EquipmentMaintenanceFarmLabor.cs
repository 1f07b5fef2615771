using System;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>A farm labor working on an equipment maintenance.</summary>
    public class EquipmentMaintenanceFarmLabor
    {
        public Guid Id { get; set; }
    }
}
