using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Fertilizing.EffluentStock
{
    /// <summary>
    /// Contrat du service de synchro offline SyncEffluentStockService
    /// </summary>
    public interface ISyncEffluentStockService : ISyncService
    {
    }
}
