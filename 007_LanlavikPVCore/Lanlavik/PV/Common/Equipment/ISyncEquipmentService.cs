using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>
    /// Contrat du service de synchro offline SyncEquipmentService
    /// </summary>
    public interface ISyncEquipmentService : ISyncService
    {
    }
}
