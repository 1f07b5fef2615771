using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Export
{
    /// <summary>
    /// Contrat du service de synchro offline SyncExportHistoryService
    /// </summary>
    public interface ISyncExportHistoryService : ISyncService
    {
    }
}
