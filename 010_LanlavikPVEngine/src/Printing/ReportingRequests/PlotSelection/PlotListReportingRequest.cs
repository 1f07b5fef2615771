/*
 * Plot list request; its one override only calls the base dictionary setup.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    public class PlotListReportingRequest : PlotSelectionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
        }
    }
}
