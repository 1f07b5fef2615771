using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatActionService
    /// </summary>
    public interface ISyncPCFormatActionService : ISyncService
    {
    }
}
