using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.HarvestYear
{
    /// <summary>
    /// Contrat du service de synchro offline SyncHarvestYearService
    /// </summary>
    public interface ISyncHarvestYearService : ISyncService
    {
    }
}
