using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Operation
{
    /// <summary>
    /// Contrat du service SyncPCFormatOperationService
    /// </summary>
    public interface ISyncPCFormatOperationService : ISyncService
    {
    }
}
