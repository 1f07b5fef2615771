using System;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>An equipment (PV.Equipment): its kind and its guidance settings.</summary>
    public class Equipment
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Id of the equipment kind (an EquipmentKindKinds value).</summary>
        public int EquipmentKindId { get; set; }

        public EquipmentGuidance EquipmentGuidance { get; set; }
    }
}
