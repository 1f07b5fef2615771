using Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection
{
    /// <summary>
    /// Request for "subsity PAC declaration"
    /// </summary>
    public sealed class PACDeclarationReportingRequest : FarmSelectionReportingRequest
    {
        //Pas de paramétres au plus haut niveau donc pas d'override de InitIterationParametersDic.
        //Pas de paramétres d'impression au niveau du plus haut niveau donc pas d'override de InitParameters.
    }
}
