using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>
    /// Contrat du service de synchro offline SyncSheetService
    /// </summary>
    public interface ISyncSheetService : ISyncService
    {
    }
}
