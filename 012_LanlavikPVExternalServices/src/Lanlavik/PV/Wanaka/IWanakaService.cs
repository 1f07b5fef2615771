/*
 * Declares service calls matching the data-access contract, except that loading orders takes no
 * connection argument.
 */
using Lanlavik.Data;
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.Wanaka
{
    public interface IWanakaService
    {
        BusinessResult<List<Guid>> GetDeletedItemIds(DateTime? fromDateTime);
        BusinessResult<List<WanakaOrder>> LoadWanakaOrders(List<Guid> farmIds, int harvestYear , DateTime? fromDateTime, PaginationManager<WanakaOrder> paginationManager);
    }
}
