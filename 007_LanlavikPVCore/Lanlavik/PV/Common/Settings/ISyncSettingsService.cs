using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Contrat du service de synchro offline SyncSettingsService
    /// </summary>
    public interface ISyncSettingsService : ISyncService
    {
    }
}
