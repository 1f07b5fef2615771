/*
 * A List of SoilKind, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.SoilKind
{
    /// <summary>A list of SoilKind.</summary>
    public class SoilKindCollection : List<SoilKind>
    {
        public SoilKindCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public SoilKindCollection(IEnumerable<SoilKind> items)
            : base(items)
        {
        }
    }
}
