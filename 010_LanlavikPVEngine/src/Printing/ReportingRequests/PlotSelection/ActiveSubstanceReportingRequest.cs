/*
 * Report request that takes all its behaviour unchanged from
 * PlotSelectionWithActionReportingRequest.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    public class ActiveSubstanceReportingRequest : PlotSelectionWithActionReportingRequest
    {
    }
}
