using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>
    /// Contrat du service de synchro offline SyncOperationKindService
    /// </summary>
    public interface ISyncOperationKindService : ISyncService
    {
    }
}
