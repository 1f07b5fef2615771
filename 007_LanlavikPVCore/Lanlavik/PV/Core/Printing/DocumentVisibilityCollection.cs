/*
 * A List of DocumentVisibility that can be created empty or filled from any sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>Visibilities of documents.</summary>
    public class DocumentVisibilityCollection : List<DocumentVisibility>
    {
        public DocumentVisibilityCollection()
        {
        }

        public DocumentVisibilityCollection(IEnumerable<DocumentVisibility> items)
            : base(items)
        {
        }
    }
}
