using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    /// <summary>
    /// Contrat du service SyncHarvestInvoiceService
    /// </summary>
    public interface ISyncHarvestInvoiceService : ISyncService
    {
    }
}
