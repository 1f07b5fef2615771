using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Contrat du service SyncSupplyEntryService
    /// </summary>
    public interface ISyncSupplyEntryService : ISyncService
    {
    }
}
