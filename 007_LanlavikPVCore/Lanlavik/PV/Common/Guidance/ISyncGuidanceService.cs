using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>
    /// Contrat du service de synchro offline SyncGuidanceService
    /// </summary>
    public interface ISyncGuidanceService : ISyncService
    {
    }
}
