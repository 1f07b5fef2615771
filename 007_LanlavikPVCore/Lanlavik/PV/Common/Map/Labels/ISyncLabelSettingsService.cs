using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>
    /// Contrat du service de synchro offline SyncLabelSettingsService
    /// </summary>
    public interface ISyncLabelSettingsService : ISyncService
    {
    }
}
