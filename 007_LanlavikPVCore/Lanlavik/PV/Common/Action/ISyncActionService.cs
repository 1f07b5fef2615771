using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// Contrat du service de synchro offline SyncActionService
    /// </summary>
    public interface ISyncActionService : ISyncService
    {
    }
}
