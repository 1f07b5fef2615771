using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatSupplyKindService
    /// </summary>
    public interface ISyncPCFormatSupplyKindService : ISyncService
    {
    }
}
