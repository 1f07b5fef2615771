using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply.OtherSupply
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatOtherSupplyService
    /// </summary>
    public interface ISyncPCFormatOtherSupplyService : ISyncService
    {
    }
}
