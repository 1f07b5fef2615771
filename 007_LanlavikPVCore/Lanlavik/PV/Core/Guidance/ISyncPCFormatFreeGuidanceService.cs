using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Contrat du service SyncPCFormatFreeGuidanceService
    /// </summary>
    public interface ISyncPCFormatFreeGuidanceService : ISyncService
    {
    }
}
