/*
 * A List of EquipmentGuidance for several equipments, built empty or from a sequence. Nothing
 * stops two entries from sharing one EquipmentId.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Guidance settings of several equipments.</summary>
    public class EquipmentGuidanceCollection : List<EquipmentGuidance>
    {
        public EquipmentGuidanceCollection()
        {
        }

        public EquipmentGuidanceCollection(IEnumerable<EquipmentGuidance> equipmentGuidances)
            : base(equipmentGuidances)
        {
        }
    }
}
