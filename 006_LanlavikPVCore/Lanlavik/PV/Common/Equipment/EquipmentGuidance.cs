using System;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Guidance settings of an equipment (PV.EquipmentGuidance).</summary>
    public class EquipmentGuidance
    {
        public Guid EquipmentId { get; set; }

        /// <summary>Working width.</summary>
        public decimal Width { get; set; }
    }
}
