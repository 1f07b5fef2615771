using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.HarvestYear
{
    /// <summary>
    /// Contrat du service SyncPCFormatHarvestYearService
    /// </summary>
    public interface ISyncPCFormatHarvestYearService : ISyncService
    {
    }
}
