using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Contrat du service SyncPCFormatPlantedGrapeService
    /// </summary>
    public interface ISyncPCFormatPlantedGrapeService : ISyncService
    {
    }
}
