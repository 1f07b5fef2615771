using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    /// <summary>
    /// Contrat du service SyncPCFormatMovementInvoiceService
    /// </summary>
    public interface ISyncPCFormatMovementInvoiceService : ISyncService
    {
    }
}
