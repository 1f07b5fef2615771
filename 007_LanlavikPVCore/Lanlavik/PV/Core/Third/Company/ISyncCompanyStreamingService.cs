using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Third.Company
{
    /// <summary>
    /// Contrat du service SyncCompanyStreamingService
    /// </summary>
    public interface ISyncCompanyStreamingService : ISyncService
    {
    }
}
