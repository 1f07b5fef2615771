using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>
    /// Contrat du service de synchro offline SyncGrowthStageService
    /// </summary>
    public interface ISyncGrowthStageService : ISyncService
    {
    }
}
