/*
 * A list of LookupSheetCategory items that can start empty or as a copy of another sequence;
 * passing a null sequence to the copying constructor throws.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Config.SheetCategory
{
    /// <summary>Sheet categories listed by a lookup.</summary>
    public class LookupSheetCategoryCollection : List<LookupSheetCategory>
    {
        public LookupSheetCategoryCollection()
        {
        }

        public LookupSheetCategoryCollection(IEnumerable<LookupSheetCategory> items)
            : base(items)
        {
        }
    }
}
