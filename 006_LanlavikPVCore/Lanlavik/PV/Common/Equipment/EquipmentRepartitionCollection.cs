/*
 * A plain List of EquipmentRepartition, created empty or by copying a sequence's items in their
 * order. A null sequence throws.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>A list of EquipmentRepartition.</summary>
    public class EquipmentRepartitionCollection : List<EquipmentRepartition>
    {
        public EquipmentRepartitionCollection()
        {
        }

        public EquipmentRepartitionCollection(IEnumerable<EquipmentRepartition> items)
            : base(items)
        {
        }
    }
}
