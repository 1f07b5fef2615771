/*
 * A List of Harvest, built empty or copied from a sequence of harvests.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>A list of Harvest.</summary>
    public class HarvestCollection : List<Harvest>
    {
        public HarvestCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public HarvestCollection(IEnumerable<Harvest> items)
            : base(items)
        {
        }
    }
}
