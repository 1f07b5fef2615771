using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Contrat du service SyncIEService
    /// </summary>
    public interface ISyncIEService : ISyncService
    {
    }
}
