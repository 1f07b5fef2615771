using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatActionStatusService
    /// </summary>
    public interface ISyncPCFormatActionStatusService : ISyncService
    {
    }
}
