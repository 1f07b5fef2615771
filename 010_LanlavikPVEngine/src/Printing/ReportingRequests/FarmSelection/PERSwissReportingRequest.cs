/*
 * Configures the PER report. InitParameters loads the PER printing settings and stores only an
 * IsProvisional flag in SpecificParameters. InitIterationParametersDic then uses that flag to pick
 * the action status for the two supply iteration entries. Because InitIterationParametersDic reads
 * SpecificParameters, it relies on InitParameters having run first.
 */
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using IterationParameters = Lanlavik.PV.Engine.Printing.IterationParameters;
using IterationRequests = Lanlavik.PV.Engine.Printing.IterationRequests;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection
{
    /// <summary>
    /// Request for "environmental indicators request" swiss report that uses FarmSelectionReportingRequest
    /// </summary>
    public class PERSwissReportingRequest : FarmSelectionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();

            IterationParametersBase iparam;
            IterationParametersBase iparamSettings;

            // Holds the IsProvisional flag set by InitParameters; the branches below read it
            // whenever their entry exists in the dictionary.
            var specificParameters = this.SpecificParameters as global::PV.Engine.Entities.Printing.DocumentKinds.FarmSelection.EnvironmentalIndicators.PERDocumentParameters;

            //Paramètres de la granularité des actions
            if (IterationParametersDic.TryGetValue(IterationRequests.SupplyPlotActionIterationRequest.StaticName, out iparam))
            {
                ((IterationParameters.SupplyPlotActionIterationParameters)iparam).ActionStatus = specificParameters.IsProvisional ? ActionStatuses.PlanLabelStocked : ActionStatuses.Performed;
                ((IterationParameters.SupplyPlotActionIterationParameters)iparam).PeriodKindId = 1;
                ((IterationParameters.SupplyPlotActionIterationParameters)iparam).StartingDate = null;
                ((IterationParameters.SupplyPlotActionIterationParameters)iparam).EndingDate = null;
            }
            // Both supply entries get the same treatment: provisional documents select
            // PlanLabelStocked and others Performed, with PeriodKindId 1 and both dates cleared.
            // Entries absent from the dictionary are left absent rather than added.
            if (IterationParametersDic.TryGetValue(PlotActionSupportSupplyIterationRequest.StaticName, out iparamSettings))
            {
                ((PlotActionSupportSupplyIterationParameters)iparamSettings).ActionStatus = specificParameters.IsProvisional ? ActionStatuses.PlanLabelStocked : ActionStatuses.Performed;
                ((PlotActionSupportSupplyIterationParameters)iparamSettings).PeriodKindId = 1;
                ((PlotActionSupportSupplyIterationParameters)iparamSettings).StartingDate = null;
                ((PlotActionSupportSupplyIterationParameters)iparamSettings).EndingDate = null;
            }
        }

        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);

            // Defaults to not provisional when no settings, or no settings Value, are found.
            var isProvisional = false;

            var settings = new PrintingSettingsService.PrintingSettingsService().LoadPERPrintingSettings(this.CurrentDocumentId, documentParameters.PrintingSettingContextLevel);

            if (settings?.Value != null)
            {
                isProvisional = settings.Value.IsProvisional;
            }

            // Replaces any SpecificParameters the base call assigned with a PER-specific instance
            // carrying only the provisional flag.
            this.SpecificParameters = new global::PV.Engine.Entities.Printing.DocumentKinds.FarmSelection.EnvironmentalIndicators.PERDocumentParameters
            {
                IsProvisional = isProvisional
            };
        }
    }
}
