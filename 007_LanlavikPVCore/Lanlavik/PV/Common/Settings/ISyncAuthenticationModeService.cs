using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Contrat du service de synchro offline SyncAuthenticationModeService
    /// </summary>
    public interface ISyncAuthenticationModeService : ISyncService
    {
    }
}
