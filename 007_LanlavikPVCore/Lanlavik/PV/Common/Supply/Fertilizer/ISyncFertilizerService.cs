using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>
    /// Contrat du service de synchro offline SyncFertilizerService
    /// </summary>
    public interface ISyncFertilizerService : ISyncService
    {
    }
}
