using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Contrat du service SyncPCFormatBurryingDelayService
    /// </summary>
    public interface ISyncPCFormatBurryingDelayService : ISyncService
    {
    }
}
