/*
 * A List of SupplyKind that starts empty or is filled from a given sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    public class SupplyKindCollection : List<SupplyKind>
    {
        public SupplyKindCollection()
        {
        }

        public SupplyKindCollection(IEnumerable<SupplyKind> items)
            : base(items)
        {
        }
    }
}
