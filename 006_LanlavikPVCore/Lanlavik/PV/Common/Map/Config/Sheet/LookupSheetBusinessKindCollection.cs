/*
 * A List of LookupSheetBusinessKind, built empty or copied from a sequence of them.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Sheet business kinds listed by a lookup.</summary>
    public class LookupSheetBusinessKindCollection : List<LookupSheetBusinessKind>
    {
        public LookupSheetBusinessKindCollection()
        {
        }

        /// <summary>
        /// Copies the items in order; a null sequence throws ArgumentNullException.
        /// </summary>
        public LookupSheetBusinessKindCollection(IEnumerable<LookupSheetBusinessKind> items)
            : base(items)
        {
        }
    }
}
