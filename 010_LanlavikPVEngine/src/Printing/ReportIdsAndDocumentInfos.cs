using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// What a document is made of: its reports, in order, its kind and code, and the concept it is printed for.
    /// </summary>
    public class ReportIdsAndDocumentInfos
    {
        public Guid DocumentId { get; set; }

        public string DocumentCode { get; set; }

        public DocumentKinds DocumentKind { get; set; }

        public ReportConceptKinds ReportConceptKind { get; set; }

        public List<Guid> ReportIds { get; set; }
    }
}
