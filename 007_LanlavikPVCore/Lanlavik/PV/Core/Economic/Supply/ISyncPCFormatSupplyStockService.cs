using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Contrat du service SyncPCFormatSupplyStockService
    /// </summary>
    public interface ISyncPCFormatSupplyStockService : ISyncService
    {
    }
}
