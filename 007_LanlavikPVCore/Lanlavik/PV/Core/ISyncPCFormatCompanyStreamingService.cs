using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core
{
    /// <summary>
    /// Contrat du service SyncPCFormatCompanyStreamingService
    /// </summary>
    public interface ISyncPCFormatCompanyStreamingService : ISyncService
    {
    }
}
