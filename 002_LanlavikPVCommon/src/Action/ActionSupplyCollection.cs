/*
 * Named list type for ActionSupply items; it adds no behavior to List<ActionSupply>, and its
 * second constructor copies the given items.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action
{
    public class ActionSupplyCollection : List<ActionSupply>
    {
        public ActionSupplyCollection()
        {
        }

        /// <summary>A collection holding the given items.</summary>
        public ActionSupplyCollection(IEnumerable<ActionSupply> items)
            : base(items)
        {
        }
    }
}
