/*
 * Invalidates supply prices and stock for transfer invoices. Each invoice is first reduced to a
 * TransferInvoiceInvalidationInformations record holding its year, farms, date and supply ids.
 * That record is then handed to a price invalidater and a stock invalidater, both built once per
 * instance on the same BusinessResult and Connect. For an update, each new invoice is paired with
 * its old version by Id, and both records are invalidated so that the old farms, date and supplies
 * are covered too. Price invalidation runs before stock invalidation in both paths.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
using Lanlavik.PV.Core.Economic.Invalidater;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Supply.Invalidater
{
    public class TransferInvoiceInvalidater
    {
        private readonly TransferInvoiceSupplyPriceInvalidater _supplyPriceInvalidater;
        private readonly TransferInvoiceStockInvalidater _stockInvalidater;

        public TransferInvoiceInvalidater(BusinessResult br, Connect connect)
        {
            _supplyPriceInvalidater = new TransferInvoiceSupplyPriceInvalidater(br, connect);
            _stockInvalidater = new TransferInvoiceStockInvalidater(br, connect);
        }

        /// <summary>
        /// Added and deleted invoices take the same path, because only the invoice's own year,
        /// farms, date and supplies decide what is invalidated.
        /// </summary>
        public void AddOrDeleteExecute(IEnumerable<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice> invoices)
        {
            foreach (var invoice in invoices)
            {
                AddOrDelete(invoice);
            }
        }

        private void AddOrDelete(Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice item)
        {
            InitInfos(item, out var infos);

            _supplyPriceInvalidater.AddOrDelete(item, infos);
            _stockInvalidater.AddOrDelete(infos);
        }

        public void UpdateExecute(
            IEnumerable<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice> newInvoices,
            IEnumerable<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice> oldInvoices
        )
        {
            foreach (var newInvoice in newInvoices)
            {
                // Old invoices are matched by Id. If there is no match, the new invoice is
                // invalidated as an added one.
                var oldInvoice = oldInvoices.FirstOrDefault(item => GuidHelper.IsEqual(newInvoice.Id, item.Id));
                if (oldInvoice == null)
                {
                    AddOrDelete(newInvoice);
                    continue;
                }
                // Both records are built so that values the invoice no longer has are still
                // invalidated. For example, when the destination farm changes, the previous
                // destination reaches the invalidaters through oldInfos. Old invoices with no
                // matching new invoice are not visited by this loop.
                InitInfos(newInvoice, out var infos);
                InitInfos(oldInvoice, out var oldInfos);
                _supplyPriceInvalidater.Update(newInvoice, infos, oldInvoice, oldInfos);
                _stockInvalidater.Update(infos, oldInfos);
            }
        }

        /// <summary>
        /// Copies the invoice fields into a fresh record. UnionWith into the HashSet drops
        /// duplicate supply ids, so a supply on several lines is passed on only once.
        /// </summary>
        private static void InitInfos(
            Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice invoice,
            out TransferInvoiceInvalidationInformations infos
        )
        {
            infos = new TransferInvoiceInvalidationInformations();
            infos.HarvestYearId = invoice.HarvestYearId;
            infos.SourceFarmId = invoice.SourceFarmId;
            infos.DestinationFarmId = invoice.DestinationFarmId;
            infos.Date = invoice.InvoiceDate;
            infos.SupplyIds.UnionWith(InvalidaterHelper.GetSupplyIds(invoice));
        }
    }

    #region Struct
    /// <summary>
    /// Plain carrier passed from TransferInvoiceInvalidater to both invalidaters. SupplyIds is
    /// created in the constructor, so InitInfos can call UnionWith without a null check.
    /// </summary>
    internal class TransferInvoiceInvalidationInformations
    {
        public HashSet<Guid> SupplyIds;
        public Guid HarvestYearId;
        public Guid SourceFarmId;
        public Guid DestinationFarmId;
        public DateTime Date;

        public TransferInvoiceInvalidationInformations()
        {
            SupplyIds = new HashSet<Guid>();
        }
    }
    #endregion
}
