/*
 * A List of Equipment, built empty or from any sequence, which is enumerated once and copied.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>A list of Equipment.</summary>
    public class EquipmentCollection : List<Equipment>
    {
        public EquipmentCollection()
        {
        }

        public EquipmentCollection(IEnumerable<Equipment> items)
            : base(items)
        {
        }
    }
}
