/*
 * A List<OtherSupply> with an empty constructor and one that copies the given supplies in their
 * order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.OtherSupply
{
    public class OtherSupplyCollection : List<OtherSupply>
    {
        public OtherSupplyCollection()
        {
        }

        public OtherSupplyCollection(IEnumerable<OtherSupply> otherSupplies)
        : base(otherSupplies)
        {
        }
    }
}
