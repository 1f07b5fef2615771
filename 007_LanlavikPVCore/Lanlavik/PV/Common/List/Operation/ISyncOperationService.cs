using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>
    /// Contrat du service de synchro offline SyncOperationService
    /// </summary>
    public interface ISyncOperationService : ISyncService
    {
    }
}
