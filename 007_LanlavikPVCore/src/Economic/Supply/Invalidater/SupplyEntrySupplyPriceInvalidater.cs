/*
 * Invalidates stored supply prices for supply entries. On add or delete it uses the supply ids
 * already collected. On update it also compares each old item with the current item of the same Id
 * and adds that supply when the effective unit price changed. The entries and infos of the last
 * call are kept in fields, where TestPriceChanged and InvalidationExecute read them.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.Progiciel.Data;
using System;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Supply.Invalidater
{
    public class SupplyEntrySupplyPriceInvalidater
    {
        private readonly BusinessResult _businessResult;
        private readonly Connect _connect;
        private SupplyEntry _currentSupplyEntry;
        private SupplyEntry _oldSupplyEntry;
        private SupplyEntryInvalidationInformations _infos;
        private SupplyEntryInvalidationInformations _oldInfos;

        public SupplyEntrySupplyPriceInvalidater(BusinessResult br, Connect connection)
        {
            _businessResult = br;
            _connect = connection;
        }

        private void TestPriceChanged(ItemSupplyEntry updateItem, ItemSupplyEntry oldItem)
        {
            if (updateItem == null || oldItem == null)
            {
                return;
            }

            // The effective unit price spreads the discount over the quantity: price 10, quantity
            // 4 and discount 8 give (40 - 8) / 4 = 8. With no discount, or a quantity of 0 or
            // less, the raw price is used.
            decimal? updatePrice = updateItem.DiscountAmount != null && updateItem.Quantity > 0 ? (((updateItem.Price * updateItem.Quantity) - updateItem.DiscountAmount) / updateItem.Quantity) : updateItem.Price;
            decimal? oldPrice = oldItem.DiscountAmount != null && oldItem.Quantity > 0 ? (((oldItem.Price * oldItem.Quantity) - oldItem.DiscountAmount) / oldItem.Quantity) : oldItem.Price;

            // A price that appears, disappears or differs after the new one is rounded to 7
            // decimals marks only the current item's supply.
            if (
                (updatePrice != null && oldPrice == null) ||
                (updatePrice == null && oldPrice != null) ||
                (updatePrice != null && oldPrice != null && Math.Round(updatePrice.Value, 7) != oldPrice))
            {
                _infos.SupplyIdsToInvalidate.Add(updateItem.SupplyId);
            }
        }

        internal void AddOrDeleteExecute(SupplyEntry currentSupplyEntry, SupplyEntryInvalidationInformations infos)
        {
            if (currentSupplyEntry == null || infos == null)
            {
                return;
            }

            _currentSupplyEntry = currentSupplyEntry;
            _infos = infos;

            InvalidationExecute();
        }

        internal void UpdateExecute(SupplyEntry oldSupplyEntry, SupplyEntry currentSupplyEntry, SupplyEntryInvalidationInformations infos, SupplyEntryInvalidationInformations oldInfos)
        {
            if (currentSupplyEntry == null || infos == null || oldSupplyEntry == null)
            {
                return;
            }

            _currentSupplyEntry = currentSupplyEntry;
            _infos = infos;
            _oldSupplyEntry = oldSupplyEntry;
            _oldInfos = oldInfos;

            // Only old items are walked, so items new in the current version are not price-checked
            // here; removed items find no match and TestPriceChanged ignores them.
            if (!_currentSupplyEntry.ItemSupplyEntries.IsNullOrEmpty() && _oldSupplyEntry.ItemSupplyEntries != null)
            {
                var updateDico = _currentSupplyEntry.ItemSupplyEntries.ToDictionary(item => item.Id);
                foreach (ItemSupplyEntry item in _oldSupplyEntry.ItemSupplyEntries)
                {
                    updateDico.TryGetValue(item.Id, out ItemSupplyEntry upd);

                    TestPriceChanged(upd, item);
                }
            }

            InvalidationExecute();
        }

        /// <summary>
        /// Each context is invalidated under its own farm; _oldInfos is assigned only by
        /// UpdateExecute.
        /// </summary>
        private void InvalidationExecute()
        {
            if (_infos != null && !_infos.SupplyIdsToInvalidate.IsNullOrEmpty())
            {
                EconomicDalService.InvalidateSuppliesPrice(_infos.SupplyIdsToInvalidate, _infos.FarmId, _connect, _businessResult);
            }

            if (_oldInfos != null && !_oldInfos.SupplyIdsToInvalidate.IsNullOrEmpty())
            {
                EconomicDalService.InvalidateSuppliesPrice(_oldInfos.SupplyIdsToInvalidate, _oldInfos.FarmId, _connect, _businessResult);
            }
        }
    }
}
