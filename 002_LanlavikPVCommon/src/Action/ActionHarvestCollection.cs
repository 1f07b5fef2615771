/*
 * Named list type for ActionHarvest items; it adds nothing to List<ActionHarvest> beyond an empty
 * constructor and a copying constructor.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action
{
    public class ActionHarvestCollection : List<ActionHarvest>
    {
        public ActionHarvestCollection()
        {
        }

        /// <summary>A collection holding the given items.</summary>
        public ActionHarvestCollection(IEnumerable<ActionHarvest> items)
            : base(items)
        {
        }
    }
}
