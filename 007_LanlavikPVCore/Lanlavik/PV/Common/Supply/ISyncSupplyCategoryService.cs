using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>
    /// Contrat du service de synchro offline SyncSupplyCategoryService
    /// </summary>
    public interface ISyncSupplyCategoryService : ISyncService
    {
    }
}
