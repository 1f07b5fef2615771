/*
 * Adapts the farm selection print job for the purchase report. InitParameters loads the document's
 * saved period settings and fixes the supply entry kinds. InitIterationParametersDic then swaps
 * the base's supply entries and item supply entries parameters for new objects carrying those
 * kinds and that period. InitParameters must run first, since the dictionary step casts
 * SpecificParameters to PurchaseReportDocumentParameters.
 */
using Lanlavik.PV.Engine.Printing.IterationParameters;
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection
{
    using global::PV.Engine.Entities.Printing;
    using System;
    using System.Collections.Generic;
    using IterationRequests = IterationRequests;
    using IterationParameters = IterationParameters;
    using global::PV.Engine.Entities.Printing.IterationParameters;
    using PrintingSettingsService;
    using BellatroData = Lanlavik.Data;

    public class PurchaseReportReportingRequest : FarmSelectionReportingRequest
    {

        /// <summary>
        /// Initialise  le dictionnaire des itérations pour l'envoie reporting. 
        /// </summary>
        public override void InitIterationParametersDic()
        {
            IterationParametersBase currentIterationParameters;

            // The base builds the dictionary only while it is null; on a repeat call the
            // replacements below run again, starting from the objects stored last time.
            base.InitIterationParametersDic();

            IterationParameters.SupplyEntriesIterationParameters supplyEntriesIterationParameters;
            IterationParameters.ItemSupplyEntriesIterationParameters itemSupplyEntriesIterationParameters;

            // Requires this class's InitParameters to have run; any other SpecificParameters type
            // makes this cast throw.
            var specificParameter = (PurchaseReportDocumentParameters)(SpecificParameters);

            // SupplyEntriesIterationParameters (Purchase)
            if (this.IterationParametersDic.TryGetValue(IterationRequests.SupplyEntriesIterationRequest.StaticName, out currentIterationParameters))
            {
                // The replacement keeps the base entry's harvest year, selected ids and sort
                // columns, and adds the purchase entry kinds, period kind and dates.
                supplyEntriesIterationParameters = new IterationParameters.SupplyEntriesIterationParameters()
                {
                    HarvestYearId = ((IterationParameters.SupplyEntriesIterationParameters)currentIterationParameters).HarvestYearId,
                    SupplyEntryKindIds = specificParameter.SupplyEntryIds,
                    SelectedIds = currentIterationParameters.SelectedIds,
                    SortedColumns = currentIterationParameters.SortedColumns,
                    PeriodKindId = specificParameter.PeriodKindId,
                    StartingDate = specificParameter.StartingDate,
                    EndingDate = specificParameter.EndingDate
                };

                // The key is removed first because Add throws while it is still present; the old
                // object is no longer held by the dictionary afterwards.
                this.IterationParametersDic.Remove(IterationRequests.SupplyEntriesIterationRequest.StaticName);
                this.IterationParametersDic.Add(IterationRequests.SupplyEntriesIterationRequest.StaticName, supplyEntriesIterationParameters);
            }

            // ItemSupplyEntriesIterationParameters (Purchase)
            if (this.IterationParametersDic.TryGetValue(IterationRequests.ItemSupplyEntriesIterationRequest.StaticName, out currentIterationParameters))
            {
                // Unlike the supply entries, only the harvest year carries over here; selected ids
                // and sort columns are not copied into the new object.
                itemSupplyEntriesIterationParameters = new IterationParameters.ItemSupplyEntriesIterationParameters()
                {
                    HarvestYearId = ((IterationParameters.ItemSupplyEntriesIterationParameters)currentIterationParameters).HarvestYearId,
                    SupplyEntryKindIds = specificParameter.SupplyEntryIds,
                    PeriodKindId = specificParameter.PeriodKindId,
                    StartingDate = specificParameter.StartingDate,
                    EndingDate = specificParameter.EndingDate
                };
                this.IterationParametersDic.Remove(IterationRequests.ItemSupplyEntriesIterationRequest.StaticName);
                this.IterationParametersDic.Add(IterationRequests.ItemSupplyEntriesIterationRequest.StaticName, itemSupplyEntriesIterationParameters);
            }


        }

        /// <summary>
        /// Initialise les parametres spécifique du document
        /// </summary>
        /// <param name="documentParameters">Paramètres du document</param>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);

            // Settings are looked up by this document's id and the context level of the document
            // parameters.
            BellatroData.BusinessResult<PurchaseReportPrintingSettings> purchaseReportBusinessResultPrintingSettings =
                new PrintingSettingsService().LoadPurchaseReportPrintingSettings(this.CurrentDocumentId, documentParameters.PrintingSettingContextLevel);

            // Defaults used when loading fails or returns no settings: period kind 2 and an open
            // date range.
            int periodKindId = 2;
            DateTime? startingDate = null;
            DateTime? endingDate = null;

            // gérer le cas où le paramétrage du document a été supprimé mais qu'on l'imprime quand même
            if (purchaseReportBusinessResultPrintingSettings.IsSuccess && purchaseReportBusinessResultPrintingSettings.Value != null)
            {

                PurchaseReportPrintingSettings purchaseReportPrintingSettings = purchaseReportBusinessResultPrintingSettings.Value;
                periodKindId = purchaseReportPrintingSettings.PeriodKindId;
                startingDate = purchaseReportPrintingSettings.StartingDate;
                endingDate = purchaseReportPrintingSettings.EndingDate;
            }

            // Both entry iterations receive this list, holding 2 then 1, as their
            // SupplyEntryKindIds filter.
            List<int> supplyEntryIds = new List<int>();
            supplyEntryIds.Add(2);
            supplyEntryIds.Add(1);

            // Replaces the FarmSelectionDocumentParameters set by the base call.
            this.SpecificParameters = new PurchaseReportDocumentParameters()
            {
                SupplyEntryIds = supplyEntryIds,
                PeriodKindId = periodKindId,
                StartingDate = startingDate,
                EndingDate = endingDate
            };
        }

    }
}
