/*
 * A List<LookupSupplyCategory> with an empty constructor and one that copies a sequence in order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    public class LookupSupplyCategoryCollection : List<LookupSupplyCategory>
    {
        public LookupSupplyCategoryCollection()
        {
        }

        public LookupSupplyCategoryCollection(IEnumerable<LookupSupplyCategory> items)
            : base(items)
        {
        }
    }
}
