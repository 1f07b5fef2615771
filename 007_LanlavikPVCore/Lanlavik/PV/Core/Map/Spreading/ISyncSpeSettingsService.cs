using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Contrat du service de synchro offline SyncSpeSettingsService
    /// </summary>
    public interface ISyncSpeSettingsService : ISyncService
    {
    }
}
