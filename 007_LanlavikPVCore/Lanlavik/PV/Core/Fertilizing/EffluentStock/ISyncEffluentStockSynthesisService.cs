using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    /// <summary>
    /// Contrat du service SyncEffluentStockSynthesisService
    /// </summary>
    public interface ISyncEffluentStockSynthesisService : ISyncService
    {
    }
}
