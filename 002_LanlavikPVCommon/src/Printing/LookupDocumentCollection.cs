/*
 * A List of LookupDocument. The sequence constructor copies the items, and a null sequence throws
 * ArgumentNullException, as List does.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Documents listed by a lookup.</summary>
    public class LookupDocumentCollection : List<LookupDocument>
    {
        public LookupDocumentCollection()
        {
        }

        public LookupDocumentCollection(IEnumerable<LookupDocument> items)
            : base(items)
        {
        }
    }
}
