using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Contrat du service SyncPCFormatEquipmentService
    /// </summary>
    public interface ISyncPCFormatEquipmentService : ISyncService
    {
    }
}
