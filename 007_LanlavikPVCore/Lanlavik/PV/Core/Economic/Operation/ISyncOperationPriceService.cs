using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Operation
{
    /// <summary>
    /// Contrat du service SyncOperationPriceService
    /// </summary>
    public interface ISyncOperationPriceService : ISyncService
    {
    }
}
