using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Contrat du service SyncExcludedSPAreaService
    /// </summary>
    public interface ISyncExcludedSPAreaService : ISyncService
    {
    }
}
