using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    /// <summary>
    /// Contrat du service SyncSupplyBatchNumberService
    /// </summary>
    public interface ISyncSupplyBatchNumberService : ISyncService
    {
    }
}
