namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>A streamed request of report layouts: the filter and what is read of them.</summary>
    public class RequestReportParameters
    {
        public ReportFilter Filter { get; set; }

        public ReportInfoLevel InfoLevel { get; set; }
    }
}
