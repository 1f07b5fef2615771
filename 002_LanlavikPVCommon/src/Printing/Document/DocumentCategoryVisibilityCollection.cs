/*
 * A List of DocumentCategoryVisibility with an empty constructor and one that copies a sequence
 * into a new list, so later edits to the source list do not reach it.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>Visibilities of document categories.</summary>
    public class DocumentCategoryVisibilityCollection : List<DocumentCategoryVisibility>
    {
        public DocumentCategoryVisibilityCollection()
        {
        }

        public DocumentCategoryVisibilityCollection(IEnumerable<DocumentCategoryVisibility> items)
            : base(items)
        {
        }
    }
}
