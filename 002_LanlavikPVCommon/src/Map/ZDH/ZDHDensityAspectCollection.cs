/*
 * A list of ZDHDensityAspect items that can start empty or be filled by copying another sequence;
 * null throws.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.ZDH
{
    public class ZDHDensityAspectCollection : List<ZDHDensityAspect>
    {
        public ZDHDensityAspectCollection()
        {
        }

        public ZDHDensityAspectCollection(IEnumerable<ZDHDensityAspect> items)
            : base(items)
        {
        }
    }
}
