using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Contrat du service SyncSupplyInventoryService
    /// </summary>
    public interface ISyncSupplyInventoryService : ISyncService
    {
    }
}
