/*
 * Farm-selection reporting request whose iteration-parameter setup just delegates to the base
 * class and adds nothing else.
 */
using Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection
{
    public class AverageLivestockReportingRequest : FarmSelectionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
        }
    }
}
