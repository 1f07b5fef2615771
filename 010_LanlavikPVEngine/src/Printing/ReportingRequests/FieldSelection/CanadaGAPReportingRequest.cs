/*
 * Builds the report-specific parameters for a CanadaGAP document on top of the
 * plot-selection-with-action request. After the base initialization, it loads the CanadaGAP
 * printing settings for the current document at the requested context level and copies only the
 * supply-label flag into new CanadaGAPDocumentParameters.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FieldSelection
{
    /// <summary>
    /// <c>CanadaGAPReportingRequest</c> is a class representing a CanadaGAPRequest... 
    /// </summary>
    public class CanadaGAPReportingRequest : PlotSelectionWithActionReportingRequest
    {
        #region IDocumentRequest Members
        /// <summary>
        /// Init document parameters
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);

            var canadaGAPPrintingSettings = new PrintingSettingsService.PrintingSettingsService().LoadCanadaGAPPrintingSettings(this.CurrentDocumentId, documentParameters.PrintingSettingContextLevel);
            // Stays true when the settings result or its value is null.
            bool respectSupplyLabel = true;
            if (canadaGAPPrintingSettings?.Value != null)
            {
                respectSupplyLabel = canadaGAPPrintingSettings.Value.RespectSupplyLabel;
            }

            // Undersown actions are always excluded here, whatever the settings contain.
            this.SpecificParameters = new CanadaGAPDocumentParameters()
            {
                IsUndersownActionIncluded = 0,
                RespectSupplyLabel = respectSupplyLabel,
            };
        }
        #endregion

    }
}
