using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.Burrying
{
    /// <summary>
    /// Contrat du service de synchro offline SyncBurryingModeService
    /// </summary>
    public interface ISyncBurryingModeService : ISyncService
    {
    }
}
