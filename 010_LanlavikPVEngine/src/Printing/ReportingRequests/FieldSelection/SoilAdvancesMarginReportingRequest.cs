/*
 * Sets up the soil advances margin report. InitParameters loads soil-advances printing settings
 * for the current document and first selected farm into an EconomicMarginDocumentParameters.
 * InitIterationParametersDic then swaps the support economic data entry for one that carries those
 * economic settings. The second step casts SpecificParameters, so it relies on InitParameters
 * having set it.
 */
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection;
using System.Linq;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using IterationParameters = Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FieldSelection
{
    public class SoilAdvancesMarginReportingRequest : PlotSelectionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
            IterationParametersBase iparam;

            IterationParameters.SupportEconomicDataIterationParameters supportEcoIterParams;

            EconomicMarginDocumentParameters ecoMarginSpeParam = (EconomicMarginDocumentParameters)this.SpecificParameters;

            // The existing entry is replaced by a new SupportEconomicDataIterationParameters
            // rather than cast. The new entry keeps the old selected ids and sort columns and adds
            // the economic values, the current selection as support ids and the default filter's
            // harvest year. When no entry exists, nothing is added.
            if (IterationParametersDic.TryGetValue(IterationRequests.SupportEconomicDataIterationRequest.StaticName, out iparam))
            {
                supportEcoIterParams = new IterationParameters.SupportEconomicDataIterationParameters
                {
                    AmountKindId = ecoMarginSpeParam.AmountKindId,
                    SupplyCostKindId = ecoMarginSpeParam.SupplyCostKindId,
                    HarvestPriceKindId = ecoMarginSpeParam.HarvestPriceKindId,
                    SelectedIds = iparam.SelectedIds,
                    SortedColumns = iparam.SortedColumns,
                    SelectedSupportIds = this.CurrentSelectedIds,
                    DecimalFormatId = ecoMarginSpeParam.DecimalFormatId,
                    EndDate = ecoMarginSpeParam.EndDate,
                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId

                };
                // Remove comes before Add because Add throws on a key that is already present.
                IterationParametersDic.Remove(IterationRequests.SupportEconomicDataIterationRequest.StaticName);
                IterationParametersDic.Add(IterationRequests.SupportEconomicDataIterationRequest.StaticName, supportEcoIterParams);
            }



        }

        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
            var settingsFilter = new PrintingSettingsService.SoilAdvancesPrintingSettingsFilter();

            settingsFilter.DocumentId = this.CurrentDocumentId;
            // With no farm ids, FirstOrDefault gives the element type's default value.
            settingsFilter.FarmId = documentParameters.DefaultFilterSettings.FarmIds.FirstOrDefault();

            var settings = new PrintingSettingsService.PrintingSettingsService().LoadSoilAdvancesPrintingSettings(settingsFilter, documentParameters.PrintingSettingContextLevel);


            // Harvest price kind is always NotApplicable. EndDate takes the document's
            // EconomicEndingDate when set; when that is null, it falls back to the ending date
            // from the settings.
            this.SpecificParameters = new EconomicMarginDocumentParameters
            {
                AmountKindId = settings.Value.AmountKindId,
                SupplyCostKindId = settings.Value.SupplyCostKindId,
                HarvestPriceKindId = (int)Lanlavik.PV.Common.Economic.HarvestPriceKinds.NotApplicable,
                DecimalFormatId = settings.Value.DecimalFormatId,
                EndDate = documentParameters.EconomicEndingDate ?? settings.Value.EconomicEndingDate
            };
        }
    }
}
