using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Tfi
{
    /// <summary>
    /// Contrat du service SyncActionSupportSupplyTfiService
    /// </summary>
    public interface ISyncActionSupportSupplyTfiService : ISyncService
    {
    }
}
