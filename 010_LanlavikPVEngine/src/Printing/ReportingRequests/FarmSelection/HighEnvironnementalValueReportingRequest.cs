/*
 * Farm-selection reporting request whose two overrides, iteration-parameter setup and parameter
 * initialisation, each just call the base implementation, so it behaves like its base class.
 */
using Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection;


namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection
{
    public class HighEnvironnementalValueReportingRequest : FarmSelectionReportingRequest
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
