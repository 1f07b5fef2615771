/*
 * A List of LookupSheet, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Sheets listed by a lookup.</summary>
    public class LookupSheetCollection : List<LookupSheet>
    {
        public LookupSheetCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public LookupSheetCollection(IEnumerable<LookupSheet> items)
            : base(items)
        {
        }
    }
}
