/*
 * Farm selection print request whose iteration dictionary is built only by the unchanged base farm
 * selection setup.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection
{
    using IterationRequests;

    public class TitlePageReportingRequest : FarmSelectionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
        }
    }
}
