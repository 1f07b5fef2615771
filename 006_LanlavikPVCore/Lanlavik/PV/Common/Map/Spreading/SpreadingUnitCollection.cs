/*
 * A List<SpreadingUnit> with no members of its own beyond its two constructors, empty or copying.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    public class SpreadingUnitCollection : List<SpreadingUnit>
    {
        public SpreadingUnitCollection()
        {
        }

        public SpreadingUnitCollection(IEnumerable<SpreadingUnit> items)
            : base(items)
        {
        }
    }
}
