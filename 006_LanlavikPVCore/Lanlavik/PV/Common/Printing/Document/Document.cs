using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>A printable document and the reports (layouts) it is made of.</summary>
    public class Document
    {
        public Guid Id { get; set; }

        public DocumentDescription DocumentDescription { get; set; }

        public Lanlavik.PV.Common.Printing.Report.ReportCollection Reports { get; set; }

        /// <summary>Place of the document in its category.</summary>
        public int Order { get; set; }
    }
}
