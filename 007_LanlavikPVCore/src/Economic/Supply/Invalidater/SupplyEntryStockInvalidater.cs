/*
 * Forwards collected supply ids to the stock engine so that stock is invalidated for one farm,
 * harvest year and entry date; nothing happens when no ids were collected.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Economic.Supply.Invalidater
{
    public class SupplyEntryStockInvalidater
    {
        private BusinessResult _businessResult;
        private Connect _connect;

        public SupplyEntryStockInvalidater(BusinessResult br, Connect connection)
        {
            _businessResult = br;
            _connect = connection;
        }

        internal void Execute(SupplyEntryInvalidationInformations infos)
        {
            if (infos == null || infos.SupplyIdsToInvalidate.IsNullOrEmpty())
            {
                return;
            }

            // Only the single farm of infos is passed, and the entry date may be null.
            StockEngine.InvalidateStock(infos.HarvestYearId, new[] { infos.FarmId }, infos.SupplyIdsToInvalidate, infos.EntryDate, _connect, _businessResult);
        }

        /// <summary>
        /// The current and old contexts are invalidated separately, so a change of farm or year
        /// affects both.
        /// </summary>
        internal void UpdateExecute(SupplyEntryInvalidationInformations infos, SupplyEntryInvalidationInformations oldInfos)
        {
            if (!infos.SupplyIdsToInvalidate.IsNullOrEmpty())
            {
                Execute(infos);
            }

            if (!oldInfos.SupplyIdsToInvalidate.IsNullOrEmpty())
            {
                Execute(oldInfos);
            }
        }
    }
}
