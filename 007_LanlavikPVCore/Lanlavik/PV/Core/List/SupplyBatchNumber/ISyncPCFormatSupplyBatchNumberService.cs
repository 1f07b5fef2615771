using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    /// <summary>
    /// Contrat du service SyncPCFormatSupplyBatchNumberService
    /// </summary>
    public interface ISyncPCFormatSupplyBatchNumberService : ISyncService
    {
    }
}
