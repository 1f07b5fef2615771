using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    /// <summary>
    /// Contrat du service SyncMovementInvoiceService
    /// </summary>
    public interface ISyncMovementInvoiceService : ISyncService
    {
    }
}
