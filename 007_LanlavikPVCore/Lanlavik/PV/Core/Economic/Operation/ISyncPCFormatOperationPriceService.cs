using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Operation
{
    /// <summary>
    /// Contrat du service SyncPCFormatOperationPriceService
    /// </summary>
    public interface ISyncPCFormatOperationPriceService : ISyncService
    {
    }
}
