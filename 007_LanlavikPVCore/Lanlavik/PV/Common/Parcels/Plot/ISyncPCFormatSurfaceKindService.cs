using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatSurfaceKindService
    /// </summary>
    public interface ISyncPCFormatSurfaceKindService : ISyncService
    {
    }
}
