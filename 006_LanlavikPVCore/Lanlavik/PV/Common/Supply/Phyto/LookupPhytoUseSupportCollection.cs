/*
 * A List<LookupPhytoUseSupport> whose only additions are an empty constructor and one that copies
 * a sequence in order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    public class LookupPhytoUseSupportCollection : List<LookupPhytoUseSupport>
    {
        public LookupPhytoUseSupportCollection()
        {
        }

        public LookupPhytoUseSupportCollection(IEnumerable<LookupPhytoUseSupport> items)
            : base(items)
        {
        }
    }
}
