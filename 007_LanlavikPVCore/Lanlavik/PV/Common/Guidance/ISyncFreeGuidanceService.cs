using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>
    /// Contrat du service de synchro offline SyncFreeGuidanceService
    /// </summary>
    public interface ISyncFreeGuidanceService : ISyncService
    {
    }
}
