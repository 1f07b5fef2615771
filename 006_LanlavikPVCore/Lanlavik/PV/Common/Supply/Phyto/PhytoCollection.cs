/*
 * A List<Phyto> with an empty and a copying constructor and no other members.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    public class PhytoCollection : List<Phyto>
    {
        public PhytoCollection()
        {
        }

        public PhytoCollection(IEnumerable<Phyto> phytos)
        : base(phytos)
        {
        }
    }
}
