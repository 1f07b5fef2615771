using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// Contrat du service de synchro offline SyncMapSettingsService
    /// </summary>
    public interface ISyncMapSettingsService : ISyncService
    {
    }
}
