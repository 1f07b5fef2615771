using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Contrat du service de synchro offline SyncSheetCategoryService
    /// </summary>
    public interface ISyncSheetCategoryService : ISyncService
    {
    }
}
