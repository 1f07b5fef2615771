using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.FarmingPractice
{
    /// <summary>
    /// Contrat du service SyncFarmingPracticeService
    /// </summary>
    public interface ISyncFarmingPracticeService : ISyncService
    {
    }
}
