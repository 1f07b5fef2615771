using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Characteristic
{
    /// <summary>
    /// Contrat du service SyncCharacteristicService
    /// </summary>
    public interface ISyncCharacteristicService : ISyncService
    {
    }
}
