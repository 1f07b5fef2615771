using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Contrat du service SyncFarmstarCodeService
    /// </summary>
    public interface ISyncFarmstarCodeService : ISyncService
    {
    }
}
