using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.ZDH
{
    /// <summary>
    /// Contrat du service SyncZDHService
    /// </summary>
    public interface ISyncZDHService : ISyncService
    {
    }
}
