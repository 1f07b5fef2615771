using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Naming
{
    /// <summary>
    /// Contrat du service SyncNamingService
    /// </summary>
    public interface ISyncNamingService : ISyncService
    {
    }
}
