using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>The answer of a streamed request of report layouts: the layouts serialised in the stream, and whether there are any.</summary>
    public class ReportReponseBase : ResponseBase
    {
        public bool HasData { get; set; }
    }
}
