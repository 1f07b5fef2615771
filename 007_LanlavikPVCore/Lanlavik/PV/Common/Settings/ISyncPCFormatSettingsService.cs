using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatSettingsService
    /// </summary>
    public interface ISyncPCFormatSettingsService : ISyncService
    {
    }
}
