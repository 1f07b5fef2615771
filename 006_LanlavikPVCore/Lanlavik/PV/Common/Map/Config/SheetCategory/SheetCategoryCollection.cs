/*
 * A List of SheetCategory, built empty or copied from a sequence of them.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Config.SheetCategory
{
    /// <summary>Categories of sheets.</summary>
    public class SheetCategoryCollection : List<SheetCategory>
    {
        public SheetCategoryCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public SheetCategoryCollection(IEnumerable<SheetCategory> items)
            : base(items)
        {
        }
    }
}
