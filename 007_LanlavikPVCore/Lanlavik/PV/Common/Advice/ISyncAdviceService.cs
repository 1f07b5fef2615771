using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Advice
{
    /// <summary>
    /// Contrat du service de synchro offline SyncAdviceService
    /// </summary>
    public interface ISyncAdviceService : ISyncService
    {
    }
}
