/*
 * Named list type for ActionEquipment items; it adds no behavior to List<ActionEquipment>, and its
 * second constructor copies the given items.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action
{
    public class ActionEquipmentCollection : List<ActionEquipment>
    {
        public ActionEquipmentCollection()
        {
        }

        /// <summary>A collection holding the given items.</summary>
        public ActionEquipmentCollection(IEnumerable<ActionEquipment> items)
            : base(items)
        {
        }
    }
}
