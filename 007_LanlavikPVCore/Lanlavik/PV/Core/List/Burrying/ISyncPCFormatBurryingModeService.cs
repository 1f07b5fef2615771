using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Contrat du service SyncPCFormatBurryingModeService
    /// </summary>
    public interface ISyncPCFormatBurryingModeService : ISyncService
    {
    }
}
