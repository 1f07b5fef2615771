using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>
    /// Contrat du service de synchro offline SyncCulturalPracticeAspectService
    /// </summary>
    public interface ISyncCulturalPracticeAspectService : ISyncService
    {
    }
}
