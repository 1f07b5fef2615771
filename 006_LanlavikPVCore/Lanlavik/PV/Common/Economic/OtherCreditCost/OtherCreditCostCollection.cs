/*
 * A List of OtherCreditCost. The second constructor copies a given sequence into the new list in
 * order and throws when that sequence is null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    public class OtherCreditCostCollection : List<OtherCreditCost>
    {
        public OtherCreditCostCollection()
        {
        }

        public OtherCreditCostCollection(IEnumerable<OtherCreditCost> otherCreditCosts)
        : base(otherCreditCosts)
        {
        }
    }
}
