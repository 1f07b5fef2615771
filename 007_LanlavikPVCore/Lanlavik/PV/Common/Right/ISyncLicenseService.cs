using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Contrat du service de synchro offline SyncLicenseService
    /// </summary>
    public interface ISyncLicenseService : ISyncService
    {
    }
}
