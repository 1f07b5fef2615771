/*
 * A List<Document> with an empty constructor and one that copies the given documents in their
 * order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>A list of documents.</summary>
    public class DocumentCollection : List<Document>
    {
        public DocumentCollection()
        {
        }

        public DocumentCollection(IEnumerable<Document> documents)
            : base(documents)
        {
        }
    }
}
