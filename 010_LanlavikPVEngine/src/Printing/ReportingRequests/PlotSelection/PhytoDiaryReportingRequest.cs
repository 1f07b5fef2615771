/*
 * Phyto diary request built on the plot-with-action selection. It replaces the specific parameters
 * with phyto diary ones whose IsUndersownActionIncluded is 0, and clears DataContextIterationName
 * after the base main-concept setup.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.PV.Engine.Printing.IterationRequests;

    public class PhytoDiaryReportingRequest : PlotSelectionWithActionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
        }

        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
            SpecificParameters = new PhytoDiaryDocumentParameters
            {
                IsUndersownActionIncluded = 0,
            };
        }

        public override void InitMainIterationConcept(Reporting.Data.ReportDescription.Iteration iteration)
        {
            base.InitMainIterationConcept(iteration);
            // Cleared after the base call, so whatever the base set here does not survive.
            DataContextIterationName = null;
        }
    }
}
