using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Engine.Printing.IterationRequests;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    /// <summary>
    /// Classe du rapport de traçabilité parcellaire
    /// </summary>

	public class PlotTraceabilityReportingRequest : PlotSelectionWithActionReportingRequest
	{
        
	}
}
