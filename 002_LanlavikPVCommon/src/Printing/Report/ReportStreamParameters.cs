using System.IO;

namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>Report layouts sent as a stream (serialised) to be saved.</summary>
    public class ReportStreamParameters
    {
        public Stream Stream { get; set; }
    }
}
