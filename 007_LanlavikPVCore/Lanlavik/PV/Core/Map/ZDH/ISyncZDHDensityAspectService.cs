using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.ZDH
{
    /// <summary>
    /// Contrat du service SyncZDHDensityAspectService
    /// </summary>
    public interface ISyncZDHDensityAspectService : ISyncService
    {
    }
}
