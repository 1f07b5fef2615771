/*
 * A List of BurryingMode, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Burrying
{
    /// <summary>A list of BurryingMode.</summary>
    public class BurryingModeCollection : List<BurryingMode>
    {
        public BurryingModeCollection()
        {
        }

        /// <summary>
        /// Copies items in order; null input throws.
        /// </summary>
        public BurryingModeCollection(IEnumerable<BurryingMode> items)
            : base(items)
        {
        }
    }
}
