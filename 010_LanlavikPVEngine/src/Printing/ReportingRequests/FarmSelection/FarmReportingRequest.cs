/*
 * Farm-selection reporting request whose only override calls the base iteration-parameter setup
 * unchanged.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection
{
    public class FarmReportingRequest : FarmSelectionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
        }

      
    }
}
