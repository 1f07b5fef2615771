using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Filter of the document lookup: by code, kinds or ids, the visible ones, from a document category, with the rights applied.</summary>
    public class LookupDocumentFilter : LookupFilterBase<Guid>
    {
        public string CodeToLoad { get; set; }

        public List<DocumentKinds> DocumentKinds { get; set; }

        public bool IsOpenFromDocumentCategory { get; set; }

        public bool ApplyRights { get; set; }

        public bool GetVisibleDocument { get; set; }

        public bool NeedsNoneLabel { get; set; }

        /// <summary>The documents already in the document category edited: the lookup does not offer them again.</summary>
        public List<Guid> DocumentIds { get; set; }

        /// <summary>The document chosen in the document category edited: offered even when in <see cref="DocumentIds"/> or hidden.</summary>
        public Guid? CurrentDocumentId { get; set; }
    }
}
