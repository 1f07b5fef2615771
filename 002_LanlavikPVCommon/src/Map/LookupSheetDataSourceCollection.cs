/*
 * A list of LookupSheetDataSource items that can start empty or as a copy of another sequence;
 * passing null to the copying constructor throws.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Sheet data sources listed by a lookup.</summary>
    public class LookupSheetDataSourceCollection : List<LookupSheetDataSource>
    {
        public LookupSheetDataSourceCollection()
        {
        }

        public LookupSheetDataSourceCollection(IEnumerable<LookupSheetDataSource> items)
            : base(items)
        {
        }
    }
}
