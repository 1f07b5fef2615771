/*
 * Invalidates supply prices through EconomicDalService for the farms and year of a transfer
 * invoice. For an update, it runs the add/delete path for the new version and then for the old
 * one, using the result and connection given at construction.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
using Lanlavik.PV.Core.Economic.Invalidater;
using Lanlavik.PV.Engine.Economic;

namespace Lanlavik.PV.Core.Economic.Supply.Invalidater
{
    public class TransferInvoiceSupplyPriceInvalidater
    {
        private readonly BusinessResult _businessResult;
        private readonly Connect _connect;

        public TransferInvoiceSupplyPriceInvalidater(BusinessResult br, Connect connect)
        {
            this._businessResult = br;
            this._connect = connect;
        }

        internal void AddOrDelete(Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice item, TransferInvoiceInvalidationInformations infos)
        {
            // A null invoice or record makes the call a no-op, and no error is added to the
            // result.
            if (item != null && infos != null)
            {
                // Prices are invalidated per farm: once for the source and once for the
                // destination, each time over the same supply set and harvest year.
                EconomicDalService.InvalidateSuppliesPrice(infos.SupplyIds, infos.SourceFarmId, infos.HarvestYearId, _connect, _businessResult);
                EconomicDalService.InvalidateSuppliesPrice(infos.SupplyIds, infos.DestinationFarmId, infos.HarvestYearId, _connect, _businessResult);
            }
        }

        internal void Update(Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice newInvoice, TransferInvoiceInvalidationInformations infos, Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice oldInvoice, TransferInvoiceInvalidationInformations oldInfos)
        {
            // The old version is invalidated as well, so farms or supplies dropped by the edit
            // lose their price too.
            AddOrDelete(newInvoice, infos);
            AddOrDelete(oldInvoice, oldInfos);
        }
    }
}
