/*
 * A List<FarmLabor> with an empty constructor and one that copies the given items in their order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>A list of FarmLabor.</summary>
    public class FarmLaborCollection : List<FarmLabor>
    {
        public FarmLaborCollection()
        {
        }

        public FarmLaborCollection(IEnumerable<FarmLabor> items)
            : base(items)
        {
        }
    }
}
