using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Contrat du service SyncSpreadingUnitService
    /// </summary>
    public interface ISyncSpreadingUnitService : ISyncService
    {
    }
}
