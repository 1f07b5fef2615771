using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Contrat du service de synchro offline SyncSamlSettingsService
    /// </summary>
    public interface ISyncSamlSettingsService : ISyncService
    {
    }
}
