using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>
    /// Contrat du service de synchro offline SyncExclusionCauseService
    /// </summary>
    public interface ISyncExclusionCauseService : ISyncService
    {
    }
}
