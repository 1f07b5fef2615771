using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>
    /// Contrat du service de synchro offline SyncSupplyStockService
    /// </summary>
    public interface ISyncSupplyStockService : ISyncService
    {
    }
}
