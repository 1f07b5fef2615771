using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>
    /// Contrat du service de synchro offline SyncHarvestService
    /// </summary>
    public interface ISyncHarvestService : ISyncService
    {
    }
}
