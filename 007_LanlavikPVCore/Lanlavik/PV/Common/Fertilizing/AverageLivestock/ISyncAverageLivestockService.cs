using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Fertilizing.AverageLivestock
{
    /// <summary>
    /// Contrat du service de synchro offline SyncAverageLivestockService
    /// </summary>
    public interface ISyncAverageLivestockService : ISyncService
    {
    }
}
