/*
 * A List of ZNTKind, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.ZNT
{
    /// <summary>A list of ZNTKind.</summary>
    public class ZNTKindCollection : List<ZNTKind>
    {
        public ZNTKindCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public ZNTKindCollection(IEnumerable<ZNTKind> items)
            : base(items)
        {
        }
    }
}
