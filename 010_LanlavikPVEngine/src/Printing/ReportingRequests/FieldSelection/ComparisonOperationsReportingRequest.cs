/*
 * Sets up a comparison-operations report on top of the plot-selection-with-action request.
 * InitMainIterationConcept keeps the base main concept but clears the data-context iteration name.
 * InitParameters starts from fixed defaults and overrides the period, dates, amount kind and
 * decimal format from the document's comparison printing settings. It takes the supply cost kind
 * from the user-level economic settings and stores the combined values as SpecificParameters.
 */
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection;
using System;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FieldSelection
{
    /// <summary>
    /// Comparison operations reporting request
    /// </summary>
    public class ComparisonOperationsReportingRequest : PlotSelectionWithActionReportingRequest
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
        /// Init document parameters
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);

            // Fallback values; each one is kept only when its source below is missing.
            int periodKindId = 2;
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            int amountKindId = 2;
            int supplyCostKindId = 1;
            DecimalFormatEconomicPrinting decimalFormatId = DecimalFormatEconomicPrinting.Max_2B;

            var comparisonOperationPrintingSettings = new PrintingSettingsService.PrintingSettingsService().LoadComparisonOperationsPrintingSettings(this.CurrentDocumentId, documentParameters.PrintingSettingContextLevel);

            var server = new PrintingEconomicUserSettingsDalService();
            // Always read at user level, regardless of the document's context level.
            var userParameters = (PrintingEconomicUserSettings)server.LoadSettings(Common.Settings.PVContextLevel.User, out Data.BusinessResult businessResultParameters);
            
            // A null result or null value keeps all five document defaults; supply cost kind never
            // comes from this object.
            if (comparisonOperationPrintingSettings?.Value != null)
            {
                periodKindId = comparisonOperationPrintingSettings.Value.PeriodKindId;
                startingDate = comparisonOperationPrintingSettings.Value.StartingDate;
                endingDate = comparisonOperationPrintingSettings.Value.EndingDate;
                amountKindId = comparisonOperationPrintingSettings.Value.AmountKindId;
                decimalFormatId = comparisonOperationPrintingSettings.Value.DecimalFormatId;
            }
            // With no user settings, supply cost kind stays 1.
            if (userParameters != null)
            {
                supplyCostKindId = userParameters.SupplyCostKindId;
            }

            // Replaces any SpecificParameters assigned earlier, including by the base call.
            this.SpecificParameters = new ComparisonOperationDocumentParameters()
            {
                PeriodKindId = periodKindId,
                StartingDate = startingDate,
                EndingDate = endingDate,
                AmountKindId = amountKindId,
                SupplyCostKindId = supplyCostKindId,
                DecimalFormatId = decimalFormatId,                
            };
        }
        #endregion
    }
}
