using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>
    /// Contrat du service SyncActiveSubstanceService
    /// </summary>
    public interface ISyncActiveSubstanceService : ISyncService
    {
    }
}
