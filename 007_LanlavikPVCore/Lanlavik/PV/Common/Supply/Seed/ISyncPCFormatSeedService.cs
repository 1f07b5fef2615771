using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply.Seed
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatSeedService
    /// </summary>
    public interface ISyncPCFormatSeedService : ISyncService
    {
    }
}
