using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.Target
{
    /// <summary>
    /// Contrat du service de synchro offline SyncTargetService
    /// </summary>
    public interface ISyncTargetService : ISyncService
    {
    }
}
