using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Contrat du service SyncPCFormatSupplyInventoryService
    /// </summary>
    public interface ISyncPCFormatSupplyInventoryService : ISyncService
    {
    }
}
