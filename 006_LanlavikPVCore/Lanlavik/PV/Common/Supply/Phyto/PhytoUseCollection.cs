/*
 * A List<PhytoUse> with an empty constructor and one that copies the given uses in their order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>The uses of a phyto product.</summary>
    public class PhytoUseCollection : List<PhytoUse>
    {
        public PhytoUseCollection()
        {
        }

        public PhytoUseCollection(IEnumerable<PhytoUse> phytoUses) : base(phytoUses)
        {
        }
    }
}
