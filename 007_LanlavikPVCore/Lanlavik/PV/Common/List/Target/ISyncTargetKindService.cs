using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.Target
{
    /// <summary>
    /// Contrat du service de synchro offline SyncTargetKindService
    /// </summary>
    public interface ISyncTargetKindService : ISyncService
    {
    }
}
