/*
 * A List of LookupFarmGroup that starts empty or is filled from a given sequence of farm groups.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    public class LookupFarmGroupCollection : List<LookupFarmGroup>
    {
        public LookupFarmGroupCollection()
        {
        }

        public LookupFarmGroupCollection(IEnumerable<LookupFarmGroup> farmGroups) : base(farmGroups)
        {
        }
    }
}
