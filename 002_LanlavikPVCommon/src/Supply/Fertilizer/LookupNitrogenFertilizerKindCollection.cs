/*
 * A List of LookupNitrogenFertilizerKind that starts empty or is filled from a given sequence of
 * items, keeping their order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    public class LookupNitrogenFertilizerKindCollection : List<LookupNitrogenFertilizerKind>
    {
        public LookupNitrogenFertilizerKindCollection()
        {
        }

        public LookupNitrogenFertilizerKindCollection(IEnumerable<LookupNitrogenFertilizerKind> items)
            : base(items)
        {
        }
    }
}
