/*
 * A List of LookupObjectBusinessKind, built empty or copied from a sequence of them.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Object business kinds listed by a lookup.</summary>
    public class LookupObjectBusinessKindCollection : List<LookupObjectBusinessKind>
    {
        public LookupObjectBusinessKindCollection()
        {
        }

        /// <summary>
        /// Copies the items in order; a null sequence throws.
        /// </summary>
        public LookupObjectBusinessKindCollection(IEnumerable<LookupObjectBusinessKind> items)
            : base(items)
        {
        }
    }
}
