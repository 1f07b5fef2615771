using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Contrat du service SyncPCFormatSupplyInvoiceService
    /// </summary>
    public interface ISyncPCFormatSupplyInvoiceService : ISyncService
    {
    }
}
