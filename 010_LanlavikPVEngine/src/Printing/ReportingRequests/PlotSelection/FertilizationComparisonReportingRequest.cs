/*
 * Sets up the fertilization comparison report. InitParameters stores the plot kinds Active and
 * Terminated and excludes undersown actions. InitIterationParametersDic, which must run after it,
 * swaps the plot iteration entry for one filtered on those plot kinds.
 */
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using System.Collections.Generic;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using IterationParametersBase = Lanlavik.PV.Engine.Printing.IterationParameters.IterationParametersBase;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    /// <summary>
    /// Classe du tableau comparatif des fertilisations
    /// </summary>
    public class FertilizationComparisonReportingRequest : PlotSelectionWithActionReportingRequest
    {
        #region Méthodes

        /// <summary>
        /// Initialise les paramètres des iterations
        /// </summary>
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
            PlotIterationParameters param;
            IterationParametersBase plotIterationBase;
            var currentSpecificParams = (FertilizationComparisonDocumentParameters)SpecificParameters;
            // If the plot entry exists, it is rebuilt rather than edited. The harvest year,
            // selection and sort order are copied from the old entry and only PVPlotKinds changes.
            // If there is no plot entry, nothing is added.
            if (IterationParametersDic.TryGetValue(PlotIterationRequest.StaticName, out plotIterationBase))
            {
                var plotIterationParam = (PlotIterationParameters)plotIterationBase;
                param = new PlotIterationParameters
                {
                    HarvestYearId = plotIterationParam.HarvestYearId,
                    PVPlotKinds = currentSpecificParams.PVPlotKinds,
                    SelectedIds = plotIterationBase.SelectedIds,
                    SortedColumns = plotIterationBase.SortedColumns
                };
                // Removed first because Dictionary.Add throws when the key is already present.
                IterationParametersDic.Remove(PlotIterationRequest.StaticName);
                IterationParametersDic.Add(PlotIterationRequest.StaticName, param);
            }
        }

        /// <summary>
        /// Initialise les paramètres du reporting
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
            // The value 0 for IsUndersownActionIncluded is read by the parent's
            // InitIterationParametersDic and copied into several action entries.
            this.SpecificParameters = new FertilizationComparisonDocumentParameters
            {
                IsUndersownActionIncluded = 0,
                PVPlotKinds = PVPlotKinds.Active | PVPlotKinds.Terminated,
            };
        }
        #endregion Méthodes
    }
}
