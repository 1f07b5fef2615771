using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map.Znt
{
    /// <summary>
    /// Contrat du service de synchro offline SyncExcludedZntAreaService
    /// </summary>
    public interface ISyncExcludedZntAreaService : ISyncService
    {
    }
}
