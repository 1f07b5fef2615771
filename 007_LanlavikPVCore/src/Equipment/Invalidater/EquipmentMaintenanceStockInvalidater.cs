/*
 * Invalidates stock for the supplies of one maintenance in a single StockEngine.InvalidateStock
 * call, using its harvest year, farms and start date.
 */
using Lanlavik.Data;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Equipment.Invalidater
{
    /// <summary>
    /// Manages stock and supplies exit stock invaldiation for equipment maintenance
    /// </summary>
    public class EquipmentMaintenanceStockInvalidater
    {
        private readonly BusinessResult _businessResult;
        private readonly ConnectBase _connect;

        /// <summary>
        /// Constructor
        /// </summary>
        public EquipmentMaintenanceStockInvalidater(BusinessResult br, ConnectBase connection)
        {
            _businessResult = br;
            _connect = connection;
        }


        internal void Execute(EquipmentMaintenanceInvalidationInfomartions infos)
        {
            // Returns without calling the engine when there are no supplies; an empty farm list
            // does not stop the call.
            if (infos == null || infos.SupplyIdsToInvalidate.IsNullOrEmpty())
            {
                return;
            }

            // Errors from the engine go into the business result shared with the maintenance
            // invalidater.
            StockEngine.InvalidateStock(infos.HarvestYearId, infos.FarmIds, infos.SupplyIdsToInvalidate, infos.MaintenanceDate, _connect, _businessResult);
        }
    }
}
