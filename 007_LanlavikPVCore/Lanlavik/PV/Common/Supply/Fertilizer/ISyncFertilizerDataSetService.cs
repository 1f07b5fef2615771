using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>
    /// Contrat du service de synchro offline SyncFertilizerDataSetService
    /// </summary>
    public interface ISyncFertilizerDataSetService : ISyncService
    {
    }
}
