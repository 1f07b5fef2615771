/*
 * Sale report over a harvest selection, narrowed by a period. InitParameters reads the period kind
 * and dates from the sale-report printing settings into SpecificParameters.
 * InitIterationParametersDic relies on that object. It first lets the base build the harvest,
 * invoice, invoice line and calculated-property entries. It then replaces each entry it finds with
 * a new object that keeps the year, selection and sort columns and adds the period kind and dates.
 * The harvest entry is also marked to use harvest invoices. Any entry the base did not create is
 * simply skipped.
 */
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.HarvestSelection
{
    /// <summary>
    /// Sale Report Reporting Request
    /// </summary>
    public class SaleReportReportingRequest : HarvestSelectionReportingRequest
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public SaleReportReportingRequest()
        {
        }
        #endregion

        #region IDocumentRequest Members
        /// <summary>
        /// Init iteration parameters dictionary
        /// </summary>
        public override void InitIterationParametersDic()
        {
            // The base builds entries only when the dictionary is null. On a later call, the
            // existing entries, which already carry a period, are rebuilt from themselves with the
            // current period.
            base.InitIterationParametersDic();

            // A wrong type throws here. A null SpecificParameters throws when the first found
            // entry reads its period, so InitParameters must run first.
            SaleReportDocumentParameters parameters = (SaleReportDocumentParameters)this.SpecificParameters;
            // Each entry is rebuilt as a new object rather than edited, and Remove before Add
            // avoids the duplicate-key exception Add would throw. Only the fields listed are
            // carried over, so any other value set on the old object is lost.
            if (this.IterationParametersDic.TryGetValue(HarvestIterationRequest.StaticName, out IterationParametersBase harvestIterationParametersBase))
            {
                HarvestIterationParameters harvestIterationParameters = new HarvestIterationParameters()
                {
                    HarvestYearId = ((HarvestIterationParameters)harvestIterationParametersBase).HarvestYearId,
                    SelectedHarvestIds = ((HarvestIterationParameters)harvestIterationParametersBase).SelectedHarvestIds,
                    SortedColumns = harvestIterationParametersBase.SortedColumns,
                    PeriodKindId = parameters.PeriodKindId,
                    StartingDate = parameters.StartingDate,
                    EndingDate = parameters.EndingDate,
                    IsHarvestInvoiceUsed = true,
                };
                this.IterationParametersDic.Remove(HarvestIterationRequest.StaticName);
                this.IterationParametersDic.Add(HarvestIterationRequest.StaticName, harvestIterationParameters);
            }

            // Invoice entries take the period but not the harvest-invoice flag.
            if (this.IterationParametersDic.TryGetValue(HarvestInvoiceIterationRequest.StaticName, out IterationParametersBase harvestInvoiceIterationParametersBase))
            {
                HarvestInvoiceIterationParameters harvestInvoiceIterationParameters = new HarvestInvoiceIterationParameters()
                {
                    HarvestYearId = ((HarvestInvoiceIterationParameters)harvestInvoiceIterationParametersBase).HarvestYearId,
                    SelectedHarvestIds = ((HarvestInvoiceIterationParameters)harvestInvoiceIterationParametersBase).SelectedHarvestIds,
                    SortedColumns = harvestInvoiceIterationParametersBase.SortedColumns,
                    PeriodKindId = parameters.PeriodKindId,
                    StartingDate = parameters.StartingDate,
                    EndingDate = parameters.EndingDate,
                };
                this.IterationParametersDic.Remove(HarvestInvoiceIterationRequest.StaticName);
                this.IterationParametersDic.Add(HarvestInvoiceIterationRequest.StaticName, harvestInvoiceIterationParameters);
            }

            // Same rebuild for invoice lines, keeping the year, selected harvests and sort
            // columns.
            if (this.IterationParametersDic.TryGetValue(HarvestInvoiceLineIterationRequest.StaticName, out IterationParametersBase harvestInvoiceLineIterationParametersBase))
            {
                HarvestInvoiceLineIterationParameters harvestInvoiceLineIterationParameters = new HarvestInvoiceLineIterationParameters()
                {
                    HarvestYearId = ((HarvestInvoiceLineIterationParameters)harvestInvoiceLineIterationParametersBase).HarvestYearId,
                    SelectedHarvestIds = ((HarvestInvoiceLineIterationParameters)harvestInvoiceLineIterationParametersBase).SelectedHarvestIds,
                    SortedColumns = harvestInvoiceLineIterationParametersBase.SortedColumns,
                    PeriodKindId = parameters.PeriodKindId,
                    StartingDate = parameters.StartingDate,
                    EndingDate = parameters.EndingDate,
                };
                this.IterationParametersDic.Remove(HarvestInvoiceLineIterationRequest.StaticName);
                this.IterationParametersDic.Add(HarvestInvoiceLineIterationRequest.StaticName, harvestInvoiceLineIterationParameters);
            }

            // The copy keeps SelectedIds and SortedColumns from the base entry, which the base
            // class built with the harvest year alone.
            if (this.IterationParametersDic.TryGetValue(HarvestCalculatedPropertiesIterationRequest.StaticName, out IterationParametersBase harvestCalculatedPropertiesIterationParametersBase))
            {
                HarvestCalculatedPropertiesIterationParameters harvestCalculatedPropertiesIterationParameters = new HarvestCalculatedPropertiesIterationParameters()
                {
                    HarvestYearId = ((HarvestCalculatedPropertiesIterationParameters)harvestCalculatedPropertiesIterationParametersBase).HarvestYearId,
                    SelectedIds = harvestCalculatedPropertiesIterationParametersBase.SelectedIds,
                    SortedColumns = harvestCalculatedPropertiesIterationParametersBase.SortedColumns,
                    PeriodKindId = parameters.PeriodKindId,
                    StartingDate = parameters.StartingDate,
                    EndingDate = parameters.EndingDate
                };
                this.IterationParametersDic.Remove(HarvestCalculatedPropertiesIterationRequest.StaticName);
                this.IterationParametersDic.Add(HarvestCalculatedPropertiesIterationRequest.StaticName, harvestCalculatedPropertiesIterationParameters);
            }
        }

        /// <summary>
        /// Init document parameters
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
            // Loaded for the current document id at the context level carried by the document
            // parameters.
            var saleReportPrintingSettingsResult = new PrintingSettingsService.PrintingSettingsService().LoadSaleReportPrintingSettings(this.CurrentDocumentId, documentParameters.PrintingSettingContextLevel);

            // Defaults are period kind 2 and open dates, used when the settings result or its
            // value is null.
            int periodKindId = 2;
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            // Only the three period fields are read from the settings.
            if (saleReportPrintingSettingsResult?.Value != null)
            {
                periodKindId = saleReportPrintingSettingsResult.Value.PeriodKindId;
                startingDate = saleReportPrintingSettingsResult.Value.StartingDate;
                endingDate = saleReportPrintingSettingsResult.Value.EndingDate;
            }

            // Overwrites the empty harvest-selection parameters the base call set.
            this.SpecificParameters = new SaleReportDocumentParameters()
            {
                PeriodKindId = periodKindId,
                StartingDate = startingDate,
                EndingDate = endingDate
            };
        }
        #endregion

    }
}
