using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Contrat du service SyncPlantedGrapeService
    /// </summary>
    public interface ISyncPlantedGrapeService : ISyncService
    {
    }
}
