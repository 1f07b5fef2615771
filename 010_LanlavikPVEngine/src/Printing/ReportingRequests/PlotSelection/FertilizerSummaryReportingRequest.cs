/*
 * Sets up the fertilizer summary report, which keeps inactive plots in addition to active and
 * terminated ones. InitParameters stores these plot kinds. InitIterationParametersDic, run after
 * it, adds the current selection to the support-supply action entry and rebuilds the plot entry
 * with the stored kinds.
 */
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using System.Collections.Generic;
using Lanlavik.PV.Common.Action;
using PV.Engine.Entities.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using IterationParametersBase = Lanlavik.PV.Engine.Printing.IterationParameters.IterationParametersBase;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    /// <summary>
    /// Classe du bilan de fertilisation
    /// </summary>
    public class FertilizerSummaryReportingRequest : PlotSelectionWithActionReportingRequest
    {
        #region Méthodes

        /// <summary>
        /// Initialise les paramètres des iterations
        /// </summary>
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
            IterationParametersBase suppPlotActionParam;
            PlotIterationParameters param;
            IterationParametersBase plotIterationBase;

            var currentSpecificParams = (FertilizerSummaryDocumentParameters)SpecificParameters;

            // The entry is edited in place. The parent creates it without setting SelectedIds, and
            // this adds the current selection to it.
            if (IterationParametersDic.TryGetValue(PlotActionSupportSupplyIterationRequest.StaticName, out suppPlotActionParam))
            {
                //Attention ici on ne veut pas les actions en dehors de la sélection
                ((PlotActionSupportSupplyIterationParameters)suppPlotActionParam).SelectedIds = CurrentSelectedIds;
            }

            // Rebuilt from the old entry's harvest year, selection and sort order, with only
            // PVPlotKinds changed. Remove precedes Add because Add rejects an existing key.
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

            // Three plot kinds combined as flags. IsUndersownActionIncluded is not assigned here,
            // so the parent reads whatever this type holds by default.
            this.SpecificParameters = new FertilizerSummaryDocumentParameters
            {
                PVPlotKinds = PVPlotKinds.Active | PVPlotKinds.Terminated | PVPlotKinds.Inactive,
            };

        }

        #endregion Méthodes
    }
}
