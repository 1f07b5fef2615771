/*
 * Farm selection print request that adds nothing to the base farm selection behaviour.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection
{
    public class FodderBalanceReportingRequest : FarmSelectionReportingRequest
    {
    }
}
