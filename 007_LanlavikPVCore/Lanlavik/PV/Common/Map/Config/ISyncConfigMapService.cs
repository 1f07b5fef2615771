using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map.Config
{
    /// <summary>
    /// Contrat du service de synchro offline SyncConfigMapService
    /// </summary>
    public interface ISyncConfigMapService : ISyncService
    {
    }
}
