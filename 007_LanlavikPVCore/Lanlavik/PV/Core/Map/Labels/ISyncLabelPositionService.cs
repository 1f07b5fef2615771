using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.Labels
{
    /// <summary>
    /// Contrat du service SyncLabelPositionService
    /// </summary>
    public interface ISyncLabelPositionService : ISyncService
    {
    }
}
