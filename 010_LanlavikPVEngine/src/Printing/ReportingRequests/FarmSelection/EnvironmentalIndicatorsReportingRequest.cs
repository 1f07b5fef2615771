/*
 * Builds the document-specific parameters for the environmental indicators report. After the base
 * setup, it reads the stored printing settings for the current document and context level. It then
 * copies two display flags into a new EnvironmentalIndicatorsDocumentParameters held in
 * SpecificParameters.
 */
using Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection
{
    /// <summary>
    /// Request for "environmental indicators request" French report that uses FarmSelectionReportingRequest
    /// </summary>
    public class EnvironmentalIndicatorsReportingRequest : FarmSelectionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
        }

        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);

            // Both flags default to 1 and keep that value when no settings exist or the loaded
            // settings have no Value.
            short isNDisplayOnly = (short)1;
            short isAdditionalInfosDisplay = (short)1;

            var settings = new PrintingSettingsService.PrintingSettingsService().LoadEnvironmentalIndicatorsPrintingSettings(this.CurrentDocumentId, documentParameters.PrintingSettingContextLevel);

            if (settings?.Value != null)
            {
                isNDisplayOnly = settings.Value.IsNDisplayOnly;
                isAdditionalInfosDisplay = settings.Value.IsAdditionalInfosDisplay;
            }


            // The IsNDisplayOnly value from the settings is stored under the property named
            // IsNOnlyDisplay.
            this.SpecificParameters = new global::PV.Engine.Entities.Printing.DocumentKinds.FarmSelection.EnvironmentalIndicators.EnvironmentalIndicatorsDocumentParameters
            {
                IsNOnlyDisplay = isNDisplayOnly,
                IsAdditionalInfosDisplay = isAdditionalInfosDisplay
            };
        }
    }
}
