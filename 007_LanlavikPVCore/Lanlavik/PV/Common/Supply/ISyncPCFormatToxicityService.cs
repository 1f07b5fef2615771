using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatToxicityService
    /// </summary>
    public interface ISyncPCFormatToxicityService : ISyncService
    {
    }
}
