/*
 * A List<Supply> with an empty and a copying constructor and no other members.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    public class SupplyCollection : List<Supply>
    {
        public SupplyCollection()
        {
        }

        public SupplyCollection(IEnumerable<Supply> supplies)
        : base(supplies)
        {
        }
    }
}
