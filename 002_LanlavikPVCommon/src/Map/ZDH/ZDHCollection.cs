/*
 * A list of ZDH items that can start empty or as a copy of a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.ZDH
{
    public class ZDHCollection : List<ZDH>
    {
        public ZDHCollection()
        {
        }

        public ZDHCollection(IEnumerable<ZDH> items)
            : base(items)
        {
        }
    }
}
