using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Contrat du service SyncSpreadingAbilityAspectService
    /// </summary>
    public interface ISyncSpreadingAbilityAspectService : ISyncService
    {
    }
}
