/*
 * Checks during synchronization that transfer invoices still refer to farms, harvest years,
 * supplies and units that exist, and flags the invoices whose references are gone.
 * CheckDeletedFarms and CheckLinkedData use the base class's CheckExistingData or
 * CommonRuleService.GetUnexistingIds to find missing ids. Each affected invoice is then reported
 * with a message id and an error kind. GetSyncMessage, overridden from the base, picks the format
 * argument for each of the four message ids. CheckDeletedFarms also returns the ids of the
 * invoices flagged as FarmDeleted.
 */
namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
    using Lanlavik.PV.Common.List.HarvestYear;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Third.Farm;
    using Progiciel.Data;

    public class SyncTransferInvoiceRuleService : SyncRuleService<TransferInvoice, SyncMessageParameters>
    {
        private const string _deletedFarmMessage = "Core.Economic.Supply.TransferInvoice.Message.DeletedFarmSyncTransferInvoiceMessage";

        private const string _deletedHarvestYearMessage = "Core.Economic.Supply.TransferInvoice.Message.DeletedHarvestYearSyncTransferInvoiceMessage";

        private const string _deletedSupplyMessage = "Core.Economic.Supply.TransferInvoice.Message.DeletedSupplySyncTransferInvoiceMessage";

        private const string _deletedUnitMessage = "Core.Economic.Supply.TransferInvoice.Message.DeletedUnitSyncTransferInvoiceMessage";

        protected override string GetSyncMessage(TransferInvoice entity, SyncMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            // Stays null for the default branch and for failed lookups; string.Format renders a
            // null argument as an empty string.
            object param = null;

            switch (syncMessageParameters.MessageId)
            {
                case _deletedFarmMessage:
                    // The farm message is always formatted with the source farm's name, even when
                    // the check that fired was on DestinationFarmId.
                    var farm = Core.Third.LoadThirdService.GetFarm(entity.SourceFarmId, GetLookupCache<LookupFarm>(), connect, businessResult);
                    if (farm != null) param = farm.Name;
                    break;
                case _deletedHarvestYearMessage:
                    var harvestYear = Core.List.LoadListService.GetHarvestYear(entity.HarvestYearId, GetLookupCache<LookupHarvestYear>(), connect, businessResult);
                    if (harvestYear != null) param = harvestYear.YearId;
                    break;
                case _deletedSupplyMessage:
                case _deletedUnitMessage:
                    // Supply and unit messages cannot name the deleted item from the invoice
                    // alone, so they show the invoice date to identify the invoice.
                    param = entity.InvoiceDate;
                    break;
                default:
                    break;
            }

            // The message id doubles as the resource key for the format string, and the current
            // culture is used to render dates and numbers.
            return string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), param);
        }

        internal BusinessResult<List<Guid>> CheckDeletedFarms(List<TransferInvoice> invoices)
        {
            var businessResult = new BusinessResult<List<Guid>>();
            // For a null or empty list the result comes back with no violations and Value left
            // unset.
            if (invoices.IsNullOrEmpty())
            {
                return businessResult;
            }

            // Source and destination farms are checked separately against PV.Farm.FarmId but write
            // into one result, so the id collection below sees violations from both passes.
            CheckExistingData(invoices, item => item.SourceFarmId, new SyncMessageParameters { MessageId = _deletedFarmMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted }, "PV.Farm", "FarmId", businessResult);

            CheckExistingData(invoices, item => item.DestinationFarmId, new SyncMessageParameters { MessageId = _deletedFarmMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted }, "PV.Farm", "FarmId", businessResult);

            // Collects the Id of every entity that carries a FarmDeleted violation; other error
            // kinds in the result are ignored here.
            businessResult.Value = new CommonRule().GetViolatedEntityIds(businessResult, "Id", new[] { BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted });

            return businessResult;
        }

        internal BusinessResult CheckLinkedData(List<TransferInvoice> invoices)
        {
            var businessResult = new BusinessResult();

            // This overload returns its own result, which is merged so the harvest year, supply
            // and unit checks share one result.
            businessResult.Merge(
                CheckExistingData(
                    invoices,
                    invoice => invoice.HarvestYearId,
                    new SyncMessageParameters { MessageId = _deletedHarvestYearMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted },
                    "PV.HarvestYear",
                    "Id"));

            CheckSupplies(invoices, businessResult);

            CheckUnits(invoices, businessResult);

            return businessResult;
        }

        private void CheckSupplies(List<TransferInvoice> invoices, BusinessResult businessResult)
        {
            // Supply ids from every line of every invoice are gathered into one list, so a single
            // existence query covers the whole batch.
            var supplyIds = invoices.SelectMany(item => item.TransferInvoiceItems.Select(line => line.SupplyId)).ToList();
            var unexistingIds = new CommonRuleService().GetUnexistingIds(supplyIds, "PV.Supply", "Id", null, businessResult);

            // Invoices are flagged only when the existence query itself succeeded; a data-access
            // failure leaves its violation without sync messages.
            if (businessResult.IsSuccess && unexistingIds.IsNotNullOrEmpty())
            {
                foreach (var tInvoice in invoices)
                {
                    foreach (var tInvoiceItem in tInvoice.TransferInvoiceItems)
                    {
                        // A message is added for each line with a missing supply, so an invoice
                        // with two such lines receives two calls.
                        if (unexistingIds.Contains(tInvoiceItem.SupplyId))
                        {
                            AddBusinessSyncMessage(tInvoice, new SyncMessageParameters { MessageId = _deletedSupplyMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, null, businessResult);
                        }
                    }
                }
            }
        }

        private void CheckUnits(List<TransferInvoice> invoices, BusinessResult businessResult)
        {
            // Unit ids are made distinct before the query, and the unit lookup is given
            // DataKinds.SharedReferentialData.
            var unitIds = invoices.SelectMany(invoice => invoice.TransferInvoiceItems.Select(item => item.UnitId)).Distinct().ToList();
            var unexistingIds = new CommonRuleService().GetUnexistingIds(unitIds, "PV.Unit", "Id", DataKinds.SharedReferentialData, null, businessResult);

            if (businessResult.IsSuccess && unexistingIds.IsNotNullOrEmpty())
            {
                foreach (var tInvoice in invoices)
                {
                    foreach (var tInvoiceItem in tInvoice.TransferInvoiceItems)
                    {
                        // Like the supply check, this reports once per matching line and not once
                        // per invoice.
                        if (unexistingIds.Contains(tInvoiceItem.UnitId))
                        {
                            AddBusinessSyncMessage(tInvoice, new SyncMessageParameters { MessageId = _deletedUnitMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, null, businessResult);
                        }
                    }
                }
            }
        }
    }
}
