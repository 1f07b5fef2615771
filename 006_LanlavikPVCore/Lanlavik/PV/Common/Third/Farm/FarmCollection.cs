/*
 * A List<Farm> with an empty constructor and one that copies the given items in their order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>A list of Farm.</summary>
    public class FarmCollection : List<Farm>
    {
        public FarmCollection()
        {
        }

        public FarmCollection(IEnumerable<Farm> items)
            : base(items)
        {
        }
    }
}
