using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Parcels.Plot.OAD
{
    /// <summary>
    /// Contrat du service SyncOADPhytoValidatingService
    /// </summary>
    public interface ISyncOADPhytoValidatingService : ISyncService
    {
    }
}
