using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Contrat du service SyncEquipmentMaintenanceService
    /// </summary>
    public interface ISyncEquipmentMaintenanceService : ISyncService
    {
    }
}
