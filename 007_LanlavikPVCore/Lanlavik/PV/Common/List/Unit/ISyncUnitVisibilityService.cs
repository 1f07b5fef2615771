using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>
    /// Contrat du service de synchro offline SyncUnitVisibilityService
    /// </summary>
    public interface ISyncUnitVisibilityService : ISyncService
    {
    }
}
