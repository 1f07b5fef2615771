/*
 * A List of SupplyCategory that starts empty or is filled from a given sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    public class SupplyCategoryCollection : List<SupplyCategory>
    {
        public SupplyCategoryCollection()
        {
        }

        public SupplyCategoryCollection(IEnumerable<SupplyCategory> items)
            : base(items)
        {
        }
    }
}
