/*
 * Declares data access for deleted item ids and for Wanaka orders filtered by farms, harvest year
 * and an optional start date, returned a page at a time.
 */
using Lanlavik.Data;
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.Wanaka
{
    public interface IWanakaDataAccess
    {
        BusinessResult<List<Guid>> GetDeletedItemIds(DateTime? fromDateTime);
        /// <summary>
        /// Callers may omit the connect argument.
        /// </summary>
        BusinessResult<List<WanakaOrder>> LoadWanakaOrders(List<Guid> farmIds, int harvestYear, DateTime? fromDate, PaginationManager<WanakaOrder> paginationManager, ConnectBase connect = null!);
    }
}
