/*
 * Invalidates stock through StockEngine for the year, farms, supplies and date held in a transfer
 * invoice record, using the result and connection given at construction.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
using Lanlavik.PV.Core.Economic;
using Lanlavik.PV.Engine.Economic.Stock;

namespace Lanlavik.PV.Core.Economic.Supply.Invalidater
{
    public class TransferInvoiceStockInvalidater
    {
        private readonly BusinessResult _businessResult;
        private readonly Connect _connect;

        public TransferInvoiceStockInvalidater(BusinessResult br, Connect connect)
        {
            this._businessResult = br;
            this._connect = connect;
        }

        internal void AddOrDelete(TransferInvoiceInvalidationInformations infos)
        {
            // Source and destination farms go into a single call, since a transfer touches stock
            // on both sides.
            StockEngine.InvalidateStock(infos.HarvestYearId, new[] { infos.SourceFarmId, infos.DestinationFarmId }, infos.SupplyIds, infos.Date, _connect, _businessResult);
        }

        internal void Update(TransferInvoiceInvalidationInformations infos, TransferInvoiceInvalidationInformations oldInfos)
        {
            // The new and old records get separate calls, so any year, farm or date the invoice no
            // longer uses is still invalidated. When nothing changed, the same scope is simply
            // invalidated twice.
            StockEngine.InvalidateStock(infos.HarvestYearId, new[] { infos.SourceFarmId, infos.DestinationFarmId }, infos.SupplyIds, infos.Date, _connect, _businessResult);
            StockEngine.InvalidateStock(oldInfos.HarvestYearId, new[] { oldInfos.SourceFarmId, oldInfos.DestinationFarmId }, oldInfos.SupplyIds, oldInfos.Date, _connect, _businessResult);
        }
    }
}
