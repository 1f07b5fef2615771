using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
    /// <summary>
    /// Contrat du service SyncTransferInvoiceService
    /// </summary>
    public interface ISyncTransferInvoiceService : ISyncService
    {
    }
}
