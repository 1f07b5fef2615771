/*
 * A List of Target, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    /// <summary>A list of Target.</summary>
    public class TargetCollection : List<Target>
    {
        public TargetCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public TargetCollection(IEnumerable<Target> items)
            : base(items)
        {
        }
    }
}
