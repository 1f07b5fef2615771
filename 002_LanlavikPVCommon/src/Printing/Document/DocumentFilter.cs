using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>Filter of the documents: by code, kinds or ids, the visible ones, those of the customer's domain only, and whether their settings are loaded with them.</summary>
    public class DocumentFilter : FilterBase
    {
        /// <summary>True when only what the user's rights let him see is loaded (the filter's own flag; FilterBase's is nullable).</summary>
        public new bool ApplyRights { get; set; }

        public string CodeToLoad { get; set; }

        public List<DocumentKinds> DocumentKinds { get; set; }

        public HashSet<Guid> IdsToLoad { get; set; }

        public bool GetVisibleDocument { get; set; }

        public bool IsOpenFromDocumentCategory { get; set; }

        public bool OnlyLoadFromCustomerDomain { get; set; }

        public bool AddDocumentSettings { get; set; }

        public bool NeedsNoneLabel { get; set; }
    }
}
