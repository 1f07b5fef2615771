/*
 * Report request that takes all its behaviour unchanged from PlotSelectionReportingRequest.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    public class AverageYieldReportingRequest : PlotSelectionReportingRequest
    {
    }
}
