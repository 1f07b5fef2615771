/*
 * Concrete cadastral plot report request. Both overrides only call the base methods, so parameter,
 * iteration and selection setup all come from CadastralPlotSelectionReportingRequest.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.CadastralPlotSelection
{
    public class CadastralPlotReportingRequest : CadastralPlotSelectionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
        }

        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
        }
    }
}
