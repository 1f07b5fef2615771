using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Contrat du service SyncPCFormatBotanicalSpeciesService
    /// </summary>
    public interface ISyncPCFormatBotanicalSpeciesService : ISyncService
    {
    }
}
