using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Advice
{
    /// <summary>
    /// Contrat du service SyncPCFormatAdviceService
    /// </summary>
    public interface ISyncPCFormatAdviceService : ISyncService
    {
    }
}
