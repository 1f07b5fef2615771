using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Contrat du service SyncPCFormatMapStreamingService
    /// </summary>
    public interface ISyncPCFormatMapStreamingService : ISyncService
    {
    }
}
