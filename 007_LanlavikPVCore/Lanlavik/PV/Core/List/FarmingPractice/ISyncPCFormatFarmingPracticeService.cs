using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.FarmingPractice
{
    /// <summary>
    /// Contrat du service SyncPCFormatFarmingPracticeService
    /// </summary>
    public interface ISyncPCFormatFarmingPracticeService : ISyncService
    {
    }
}
