/*
 * A List of LookupFarm that starts empty or is filled from a given sequence of farms.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    public class LookupFarmCollection : List<LookupFarm>
    {
        public LookupFarmCollection()
        {
        }

        public LookupFarmCollection(IEnumerable<LookupFarm> farms) : base(farms)
        {
        }
    }
}
