using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>
    /// Contrat du service de synchro offline SyncSupplyKindService
    /// </summary>
    public interface ISyncSupplyKindService : ISyncService
    {
    }
}
