/*
 * A List of BurryingDelay, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Burrying
{
    /// <summary>A list of BurryingDelay.</summary>
    public class BurryingDelayCollection : List<BurryingDelay>
    {
        public BurryingDelayCollection()
        {
        }

        /// <summary>
        /// Copies items in order; null input throws.
        /// </summary>
        public BurryingDelayCollection(IEnumerable<BurryingDelay> items)
            : base(items)
        {
        }
    }
}
