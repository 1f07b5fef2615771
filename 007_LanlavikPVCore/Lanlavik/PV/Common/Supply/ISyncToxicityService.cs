using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>
    /// Contrat du service de synchro offline SyncToxicityService
    /// </summary>
    public interface ISyncToxicityService : ISyncService
    {
    }
}
