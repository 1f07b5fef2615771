/*
 * A List<LookupPhytoUseTarget> whose only additions are an empty constructor and one that copies a
 * sequence in order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    public class LookupPhytoUseTargetCollection : List<LookupPhytoUseTarget>
    {
        public LookupPhytoUseTargetCollection()
        {
        }

        public LookupPhytoUseTargetCollection(IEnumerable<LookupPhytoUseTarget> items)
            : base(items)
        {
        }
    }
}
