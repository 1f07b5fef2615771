using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatSupplyCategoryService
    /// </summary>
    public interface ISyncPCFormatSupplyCategoryService : ISyncService
    {
    }
}
