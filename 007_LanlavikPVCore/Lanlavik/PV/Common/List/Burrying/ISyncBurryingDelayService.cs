using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.Burrying
{
    /// <summary>
    /// Contrat du service de synchro offline SyncBurryingDelayService
    /// </summary>
    public interface ISyncBurryingDelayService : ISyncService
    {
    }
}
