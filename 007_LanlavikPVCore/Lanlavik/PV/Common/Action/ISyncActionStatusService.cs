using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// Contrat du service de synchro offline SyncActionStatusService
    /// </summary>
    public interface ISyncActionStatusService : ISyncService
    {
    }
}
