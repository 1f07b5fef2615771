/*
 * Passes Wanaka queries straight to the data access layer and returns its business results
 * unchanged, adding no checks or transformation of its own.
 */
using Lanlavik.Data;
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.Wanaka
{
    public class WanakaService : IWanakaService
    {
        private readonly IWanakaDataAccess _wanakaDataAccess;

        /// <summary>
        /// Initializes a new instance of <see cref="WanakaService"/>.
        /// </summary>
        /// <param name="wanakaDataAccess">Wanaka data access.</param>
        public WanakaService(IWanakaDataAccess wanakaDataAccess)
        {
            _wanakaDataAccess = wanakaDataAccess;
        }

        /// <inheritdoc />
        public BusinessResult<List<Guid>> GetDeletedItemIds(DateTime? fromDateTime)
        {
            // fromDateTime is forwarded as given, null included.
            return _wanakaDataAccess.GetDeletedItemIds(fromDateTime);
        }

        /// <inheritdoc />
        public BusinessResult<List<WanakaOrder>> LoadWanakaOrders(List<Guid> farmIds,
                                                                  int harvestYear,
                                                                  DateTime? fromDateTime,
                                                                  PaginationManager<WanakaOrder> paginationManager
                                                                  )
        {
            // The fifth argument is always null here, and the other four are forwarded as given,
            // including the pagination manager.
            return _wanakaDataAccess.LoadWanakaOrders(farmIds, harvestYear, fromDateTime, paginationManager, null);
        }
    }
}
