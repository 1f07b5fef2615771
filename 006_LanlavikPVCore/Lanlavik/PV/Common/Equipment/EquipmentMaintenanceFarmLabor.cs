using System;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>A farm labor working on an equipment maintenance.</summary>
    public class EquipmentMaintenanceFarmLabor
    {
        public Guid Id { get; set; }

        public Guid FarmLaborId { get; set; }

        /// <summary>Time worked, in minutes.</summary>
        public int? Duration { get; set; }

        public short Order { get; set; }
    }
}
