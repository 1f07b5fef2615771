using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Contrat du service SyncMapStreamingService
    /// </summary>
    public interface ISyncMapStreamingService : ISyncService
    {
    }
}
