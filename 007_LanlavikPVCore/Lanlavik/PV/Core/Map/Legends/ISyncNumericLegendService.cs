using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.Legends
{
    /// <summary>
    /// Contrat du service SyncNumericLegendService
    /// </summary>
    public interface ISyncNumericLegendService : ISyncService
    {
    }
}
