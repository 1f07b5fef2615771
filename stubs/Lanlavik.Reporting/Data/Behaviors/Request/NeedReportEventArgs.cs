// Stand-in for Lanlavik.Reporting.Data.Behaviors.Request.NeedReportEventArgs: the engine asks which report to print next.
using System;
using System.IO;

namespace Lanlavik.Reporting.Data.Behaviors.Request
{
    public class NeedReportEventArgs : EventArgs
    {
        /// <summary>Description of the report to print (read by NativeReportDescriptionLoader); null for none.</summary>
        public Stream ReportStream { get; set; }

        /// <summary>Name the printed report takes in the document package.</summary>
        public string ReportName { get; set; }

        /// <summary>Set when this report is the last of the document.</summary>
        public bool IsDocumentCompleted { get; set; }
    }
}
