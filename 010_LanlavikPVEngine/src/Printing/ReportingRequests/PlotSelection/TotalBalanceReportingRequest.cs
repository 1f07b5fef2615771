/*
 * Total balance request over plots. InitParameters asks for both suspended and non-suspended
 * plots, and InitIterationParametersDic swaps the plot iteration entry for a new one carrying
 * those plot kinds.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.PV.Engine.Printing.IterationRequests;

    public class TotalBalanceReportingRequest : PlotSelectionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();

            IterationParametersBase iterationParameters;

            TotalBalanceDocumentParameters? parameters = (TotalBalanceDocumentParameters?)SpecificParameters;

            if (IterationParametersDic.TryGetValue(PlotIterationRequest.StaticName, out iterationParameters))
            {
                // The new entry keeps only the harvest year, selection and sort of the old one and
                // adds PVPlotKinds; other fields are not carried over.
                PlotIterationParameters plotIterationParameters = new PlotIterationParameters
                {
                    HarvestYearId = ((PlotIterationParameters)iterationParameters).HarvestYearId,
                    PVPlotKinds = parameters.PVPlotKinds,
                    SelectedIds = iterationParameters.SelectedIds,
                    SortedColumns = iterationParameters.SortedColumns,
                };

                // Remove then Add replaces the entry under the same key; Add alone would throw on
                // the existing key.
                IterationParametersDic.Remove(PlotIterationRequest.StaticName);
                IterationParametersDic.Add(PlotIterationRequest.StaticName, plotIterationParameters);
            }
        }

        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
            // Combining both flags by default selects suspended and non-suspended plots together.
            SpecificParameters = new TotalBalanceDocumentParameters()
            {
                PVPlotKinds = Common.Parcels.Plot.PVPlotKinds.suspended | Common.Parcels.Plot.PVPlotKinds.nonSuspended
            };
        }
    }
}
