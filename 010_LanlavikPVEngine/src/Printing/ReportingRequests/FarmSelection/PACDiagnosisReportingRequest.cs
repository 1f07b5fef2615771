/*
 * Farm selection print request whose iteration dictionary comes entirely from the base farm
 * selection setup, with no parameters added or changed.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection
{
    using global::PV.Engine.Entities.Printing;
    using global::PV.Engine.Entities.Printing.IterationParameters;
    using IterationParameters;
    using IterationRequests;

    public class PACDiagnosisReportingRequest : FarmSelectionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
        }
    }

}
