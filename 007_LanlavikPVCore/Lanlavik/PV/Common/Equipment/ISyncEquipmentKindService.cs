using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>
    /// Contrat du service de synchro offline SyncEquipmentKindService
    /// </summary>
    public interface ISyncEquipmentKindService : ISyncService
    {
    }
}
