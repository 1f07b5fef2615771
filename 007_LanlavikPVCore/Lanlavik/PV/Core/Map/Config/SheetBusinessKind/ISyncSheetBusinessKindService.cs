using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
    /// <summary>
    /// Contrat du service de synchro offline SyncSheetBusinessKindService
    /// </summary>
    public interface ISyncSheetBusinessKindService : ISyncService
    {
    }
}
