using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Contrat du service SyncPCFormatGrowthStageService
    /// </summary>
    public interface ISyncPCFormatGrowthStageService : ISyncService
    {
    }
}
