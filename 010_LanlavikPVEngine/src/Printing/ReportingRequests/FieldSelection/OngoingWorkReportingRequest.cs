/*
 * Sets up an ongoing-work report on top of the plot-selection-with-action request. InitParameters
 * fills SpecificParameters with the period kind, dates and operation from the ongoing-work
 * printing settings, falling back to defaults. InitIterationParametersDic relies on that object:
 * after the base builds the dictionary, it pushes the period, the dates and the undersown-action
 * flag into the plot-action iteration parameters. InitMainIterationConcept clears the data-context
 * iteration name after the base call.
 */
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection;
using System;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FieldSelection
{
    /// <summary>
    /// Ongoing work reporting request
    /// </summary>
    public class OngoingWorkReportingRequest : PlotSelectionWithActionReportingRequest
    {
        #region Document specific overrides
        /// <summary>
        /// Init the main concept kind
        /// </summary>
        public override void InitMainIterationConcept(Reporting.Data.ReportDescription.Iteration iteration)
        {
            base.InitMainIterationConcept(iteration);

            // Cleared after the base call, so any name the base assigned is dropped.
            DataContextIterationName = null;
        }

        /// <summary>
        /// Init iteration parameters dictionary
        /// </summary>
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
            //Main iteration
            OngoingWorkDocumentParameters parameters = (OngoingWorkDocumentParameters)this.SpecificParameters;
            // The same object is cast twice. Both casts succeed only when SpecificParameters is an
            // ongoing-work parameters object that also derives from the plot-selection-with-action
            // type; otherwise an InvalidCastException is thrown.
            PlotSelectionWithActionDocumentParameters actionParameters = (PlotSelectionWithActionDocumentParameters)this.SpecificParameters;
            // An existing plot-action entry is updated in place, so its other fields survive. When
            // the entry is absent, a new one is added carrying only these four values.
            if (this.IterationParametersDic.TryGetValue(PlotActionIterationRequest.StaticName, out IterationParametersBase plotActionIterationParameters))
            {
                ((PlotActionIterationParameters)plotActionIterationParameters).PeriodKindId = parameters.PeriodKindId;
                ((PlotActionIterationParameters)plotActionIterationParameters).StartingDate = parameters.StartingDate;
                ((PlotActionIterationParameters)plotActionIterationParameters).EndingDate = parameters.EndingDate;
                ((PlotActionIterationParameters)plotActionIterationParameters).IsUndersownActionIncluded = actionParameters.IsUndersownActionIncluded;
            }
            else
            {
                this.IterationParametersDic.Add(PlotActionIterationRequest.StaticName, new PlotActionIterationParameters()
                {
                    PeriodKindId = parameters.PeriodKindId,
                    StartingDate = parameters.StartingDate,
                    EndingDate = parameters.EndingDate,
                    IsUndersownActionIncluded = actionParameters.IsUndersownActionIncluded
                });
            }
        }
        /// <summary>
        /// Init document parameters
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);

            // Defaults are period kind 2, no dates and no operation, used when the settings result
            // or its value is null.
            int periodKindId = 2;
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            Guid? operationId = null;
            var ongoingWorkPrintingSettings = new PrintingSettingsService.PrintingSettingsService().LoadOngoingWorkPrintingSettings(this.CurrentDocumentId, documentParameters.PrintingSettingContextLevel);
            if (ongoingWorkPrintingSettings?.Value != null)
            {
                periodKindId = ongoingWorkPrintingSettings.Value.PeriodKindId;
                startingDate = ongoingWorkPrintingSettings.Value.StartingDate;
                endingDate = ongoingWorkPrintingSettings.Value.EndingDate;
                operationId = ongoingWorkPrintingSettings.Value.OperationId;
            }

            // The undersown flag is not set here, so it keeps the property's default value.
            this.SpecificParameters = new OngoingWorkDocumentParameters()
            {
                PeriodKindId = periodKindId,
                StartingDate = startingDate,
                EndingDate = endingDate,
                OperationId = operationId,
            };
        }
        #endregion
    }
}
