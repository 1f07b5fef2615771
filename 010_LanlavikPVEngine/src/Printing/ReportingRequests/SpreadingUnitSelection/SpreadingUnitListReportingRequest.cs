/*
 * Spreading unit list request; all behaviour comes from SpreadingUnitSelectionReportingRequest.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.SpreadingUnitSelection
{
    public class SpreadingUnitListReportingRequest : SpreadingUnitSelectionReportingRequest
    {

    }
}
