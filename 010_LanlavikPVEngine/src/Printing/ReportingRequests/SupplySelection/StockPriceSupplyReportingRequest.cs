/*
 * Adds period settings to the supply stock-price report. InitParameters loads the saved
 * stock-price printing settings for the current document into SpecificParameters.
 * InitIterationParametersDic then rebuilds the stock-price and item stock-price entries of the
 * base dictionary with that period kind and date range. It casts SpecificParameters to
 * StockPriceSupplyDocumentParameters, so it relies on this class's InitParameters having run
 * first.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using PV.Engine.Entities.Printing.IterationParameters;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.SupplySelection
{
    public class StockPriceSupplyReportingRequest : SupplySelectionReportingRequest
    {

        #region Init

        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
        
            // The entry is rebuilt as a new object that copies sort columns, selected supply ids
            // and harvest year from the existing entry, and adds the period and dates.
            if (IterationParametersDic.TryGetValue(StockPriceSupplyIterationRequest.StaticName, out IterationParametersBase tempStockPriceSupplyParameters))
            {
                var stockPriceSupplyParameters = new StockPriceSupplyIterationParameters
                {
                    SortedColumns = tempStockPriceSupplyParameters.SortedColumns,
                    PeriodKindId = ((StockPriceSupplyDocumentParameters)SpecificParameters).PeriodKindId,
                    EndingDate = ((StockPriceSupplyDocumentParameters)SpecificParameters).EndingDate,
                    StartingDate = ((StockPriceSupplyDocumentParameters)SpecificParameters).StartingDate,
                    SelectedSupplyIds = ((StockPriceSupplyIterationParameters)tempStockPriceSupplyParameters).SelectedSupplyIds,
                    HarvestYearId = ((StockPriceSupplyIterationParameters)tempStockPriceSupplyParameters).HarvestYearId,
                };
                // Remove comes before Add because Dictionary.Add throws on an existing key.
                IterationParametersDic.Remove(StockPriceSupplyIterationRequest.StaticName);
                IterationParametersDic.Add(StockPriceSupplyIterationRequest.StaticName, stockPriceSupplyParameters);
            }

            if (IterationParametersDic.TryGetValue(ItemStockPriceSupplyIterationRequest.StaticName, out IterationParametersBase temItemStockPriceSupplyParameters))
            {
                // Sort columns and harvest year are read from the stock-price entry fetched by the
                // first lookup; the period and dates come from SpecificParameters.
                var itemStockPriceSupplyParameters = new ItemStockPriceSupplyIterationParameters
                {
                    SortedColumns = tempStockPriceSupplyParameters.SortedColumns,
                    PeriodKindId = ((StockPriceSupplyDocumentParameters)SpecificParameters).PeriodKindId,
                    EndingDate = ((StockPriceSupplyDocumentParameters)SpecificParameters).EndingDate,
                    StartingDate = ((StockPriceSupplyDocumentParameters)SpecificParameters).StartingDate,
                    HarvestYearId = ((StockPriceSupplyIterationParameters)tempStockPriceSupplyParameters).HarvestYearId,
                };
                IterationParametersDic.Remove(ItemStockPriceSupplyIterationRequest.StaticName);
                IterationParametersDic.Add(ItemStockPriceSupplyIterationRequest.StaticName, itemStockPriceSupplyParameters);
            }
        }
        
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);            
            var stockPriceSupplyPrintingSettings = new PrintingSettingsService.PrintingSettingsService().LoadStockPriceSupplyPrintingSettings(
                CurrentDocumentId,
                documentParameters.PrintingSettingContextLevel);

            // Defaults used when no settings are saved: period kind 1 and no start or end date.
            var periodKindId = 1;
            DateTime? startingDate = null;
            DateTime? endingDate = null;

            if (stockPriceSupplyPrintingSettings != null)
            {
                // Value shows the settings come back as a nullable struct, so this reads them only
                // after the null check.
                periodKindId = stockPriceSupplyPrintingSettings.Value.PeriodKindId;
                startingDate = stockPriceSupplyPrintingSettings.Value.StartingDate;
                endingDate = stockPriceSupplyPrintingSettings.Value.EndingDate;
            }

            SpecificParameters = new StockPriceSupplyDocumentParameters
            {
                PeriodKindId = periodKindId,
                StartingDate = startingDate,
                EndingDate = endingDate
            };
        }

        #endregion

    }
}
