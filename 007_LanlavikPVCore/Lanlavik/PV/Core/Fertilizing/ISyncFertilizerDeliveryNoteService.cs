using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Contrat du service SyncFertilizerDeliveryNoteService
    /// </summary>
    public interface ISyncFertilizerDeliveryNoteService : ISyncService
    {
    }
}
