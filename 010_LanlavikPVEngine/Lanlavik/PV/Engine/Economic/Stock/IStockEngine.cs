using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Engine.Economic.Stock
{
    /// <summary>Supply stock of the farms (StockEngine): the stock at a date and the invalidation of stored stocks.</summary>
    public interface IStockEngine
    {
        BusinessResult InvalidateStocks(List<Guid> farmIds, Guid harvestYearId);

        /// <summary>Stock of each supply at the date, in the supply's unit; one supply entry may be left out of the count.</summary>
        BusinessResult<Dictionary<Guid, decimal>> GetStock(Guid farmId, DateTime dateStock, IEnumerable<Guid> supplyIds, Guid supplyEntryIdToExclude = default, bool isActionStartingDateUsed = false);
    }
}
