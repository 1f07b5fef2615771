using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Wanaka
{
    /// <summary>
    /// Contrat du service SyncWanakaOrderService
    /// </summary>
    public interface ISyncWanakaOrderService : ISyncService
    {
    }
}
