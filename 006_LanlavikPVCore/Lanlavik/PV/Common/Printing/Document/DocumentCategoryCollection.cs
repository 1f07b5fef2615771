/*
 * A List<DocumentCategory> with no behaviour of its own; the second constructor copies the given
 * items in their order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>Document categories.</summary>
    public class DocumentCategoryCollection : List<DocumentCategory>
    {
        public DocumentCategoryCollection()
        {
        }

        public DocumentCategoryCollection(IEnumerable<DocumentCategory> items)
            : base(items)
        {
        }
    }
}
