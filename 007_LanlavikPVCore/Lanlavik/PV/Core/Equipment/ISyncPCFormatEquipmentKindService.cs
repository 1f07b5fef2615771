using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Contrat du service SyncPCFormatEquipmentKindService
    /// </summary>
    public interface ISyncPCFormatEquipmentKindService : ISyncService
    {
    }
}
