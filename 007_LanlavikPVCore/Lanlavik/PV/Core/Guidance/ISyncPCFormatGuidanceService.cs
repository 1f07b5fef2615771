using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Contrat du service SyncPCFormatGuidanceService
    /// </summary>
    public interface ISyncPCFormatGuidanceService : ISyncService
    {
    }
}
