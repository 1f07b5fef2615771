/*
 * A List of LookupFertiFertilizer that starts empty or is filled from a given sequence, in that
 * sequence's order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    public class LookupFertiFertilizerCollection : List<LookupFertiFertilizer>
    {
        public LookupFertiFertilizerCollection()
        {
        }

        public LookupFertiFertilizerCollection(IEnumerable<LookupFertiFertilizer> items)
            : base(items)
        {
        }
    }
}
