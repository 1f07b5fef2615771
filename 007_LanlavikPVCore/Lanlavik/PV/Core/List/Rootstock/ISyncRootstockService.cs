using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Rootstock
{
    /// <summary>
    /// Contrat du service SyncRootstockService
    /// </summary>
    public interface ISyncRootstockService : ISyncService
    {
    }
}
